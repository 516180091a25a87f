/*
 * Sets its Text to the localized string for key plus suffix in Awake; UpdateText can be called
 * again to refresh it.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class TextLocalization : MonoBehaviour {

    public string key;
    public string suffix = "";

    void Awake()
    {
        UpdateText();
    }

    public void UpdateText()
    {
        GetComponent<Text>().text = Localization.GetText(key) + suffix;
    }
}
