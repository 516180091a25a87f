/*
 * Draws a horizontal progress bar by sizing its own RectTransform against its parent's width. Each
 * frame it eases a current value toward the target set by SetProgress, and it tints the bar by hue
 * from red toward green.
 */
using UnityEngine;
using UnityEngine.UI;

public class BarPanel : MonoBehaviour
{
    public bool modifyColor = true;
    public float animationProgressPerSecond = 0;

    private float currentProgress;
    private float targetProgress;

    void Start()
    {
        // With a positive animation speed the bar starts at 0 and fills to 1 over 1/speed seconds;
        // otherwise it snaps to full at once.
        SetProgress(1, forceImmediately: false);
    }

    private void Update()
    {
        if(targetProgress > currentProgress)
        {
            // Unscaled time keeps the animation moving when the time scale is 0, and Min/Max stop
            // it overshooting the target.
            currentProgress = Mathf.Min(targetProgress, currentProgress + animationProgressPerSecond * Time.unscaledDeltaTime);
        }
        else if(targetProgress < currentProgress)
        {
            currentProgress = Mathf.Max(targetProgress, currentProgress - animationProgressPerSecond * Time.unscaledDeltaTime);
        }

        UpdateBar();
    }

    public void SetProgress(float progress, bool forceImmediately = false)
    {
        targetProgress = progress;
        if (animationProgressPerSecond <= 0 || forceImmediately)
        {
            currentProgress = targetProgress;
            UpdateBar();
        }
    }

    public void UpdateBar()
    {
        var progress = currentProgress % 1.0001f;

        var parentWidth = transform.parent.GetComponent<RectTransform>().rect.width;
        GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, progress * (parentWidth - 4));

        // Stretches the middle of the range to the full hue span: 0.5 stays 0.5, values below
        // about 0.14 clamp to 0 (red) and values above about 0.86 clamp to 1, which gives hue 0.35
        // (green).
        progress = progress * 1.4f - 0.2f;
        progress = Mathf.Min(Mathf.Max(progress, 0f), 1f);
        if (modifyColor)
        {
            GetComponent<Image>().color = Color.HSVToRGB(0.35f * progress, 0.7f, 0.8f);
        }
    }
}
