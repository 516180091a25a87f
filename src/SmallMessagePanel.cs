using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A short line of text (e.g. why a build was refused) that hides itself after a while. The scene
/// builds it active; it registers itself and hides in Awake.
/// </summary>
public class SmallMessagePanel : MonoBehaviour
{
    private static SmallMessagePanel instance;

    public Text messageText;

    private float hideTime;

    private void Awake()
    {
        instance = this;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// A new message replaces the shown one. The duration is real time, so it also runs out while
    /// the game is paused.
    /// </summary>
    public static void ShowMessage(string message, float duration)
    {
        instance.messageText.text = message;
        instance.hideTime = Time.unscaledTime + duration;
        instance.gameObject.SetActive(true);
    }

    private void Update()
    {
        if (Time.unscaledTime >= hideTime)
        {
            gameObject.SetActive(false);
        }
    }
}
