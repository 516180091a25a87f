/*
 * Places a text label on screen over a world position or a moving object for a set time. The label
 * fades out near the end and then destroys itself. Init sets the message, colour, target and
 * lifetime, then calls Update at once so the label is placed before its first frame. Each later
 * frame counts the lifetime down and moves the label to the target's current screen position.
 */
using UnityEngine;
using UnityEngine.UI;

public class FloatingText : MonoBehaviour
{
    public Text text;
    public AnimationClip fadeoutClip;

    /// <summary>
    /// When null, the label stays on the fixed trackPosition instead.
    /// </summary>
    private ITransformObject trackObject;
    private Vector3 trackPosition;
    private float remainingTime;
    private Vector3 offset;
    private bool fadeoutActive;

    public void Init(string message, ITransformObject trackObject, float time, Vector3 offset, Color color)
    {
        text.text = message;
        text.color = color;
        this.trackObject = trackObject;
        this.remainingTime = time;
        this.offset = offset;

        // Places the label right away so it does not show at the template's position for one
        // frame.
        Update();
    }

    public void Init(string message, Vector3 point, float time, Vector3 offset, Color color)
    {
        text.text = message;
        text.color = color;
        trackObject = null;
        trackPosition = point;
        this.remainingTime = time;
        this.offset = offset;

        Update();
    }

    private void Update()
    {
        // Without a main camera the frame is skipped, including the countdown, so the lifetime
        // does not shrink.
        if (Camera.main == null)
            return;

        // Unscaled time keeps the countdown running while game time is paused or slowed.
        remainingTime -= Time.unscaledDeltaTime;

        if (remainingTime <= 0)
        {
            Destroy(this.gameObject);
            return;
        }
        else if (remainingTime < 0.5f && !fadeoutActive && fadeoutClip != null)
        {
            fadeoutActive = true;
            text.GetComponent<Animation>().clip = fadeoutClip;
            text.GetComponent<Animation>().Play();
        }

        if (trackObject == null)
        {
            transform.position = Camera.main.WorldToScreenPoint(trackPosition + offset);
            return;
        }

        // If the tracked object stops being valid, the label is removed at once instead of staying
        // on a stale position.
        if (!trackObject.IsValid())
        {
            Destroy(this.gameObject);
            return;
        }

        transform.position = Camera.main.WorldToScreenPoint(trackObject.GetPosition() + offset);
    }
}
