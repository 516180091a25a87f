/*
 * Sets a fill bar through its child path.
 */
using UnityEngine;
using UnityEngine.UI;

public class IngameProgressbar : MonoBehaviour
{
    public void SetProgress(float progress)
    {
        // Looks the image up on each call. Unity's Image.fillAmount is kept between 0 and 1.
        Image progressImage = transform.Find("progressmask").Find("progress").GetComponent<Image>();
        progressImage.fillAmount = progress;
    }
}
