/*
 * Mirrors its slider's value into a text, updating on every change and once at start.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class SliderTextControl : MonoBehaviour
{
    public Text text;

    public string suffix;

    // Use this for initialization
    void Start()
    {
        GetComponent<Slider>().onValueChanged.AddListener(UpdateText);
        UpdateText(GetComponent<Slider>().value);
    }

    private void UpdateText(float val)
    {
        // The cast truncates, so a value of 7.9 with suffix % shows 7%.
        text.text = ((int) val) + suffix;
    }
}
