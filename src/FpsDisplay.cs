/*
 * Counts frames over fixed one-second windows, shows the rate as a whole number on a Text, and
 * keeps the last 60 window results in a ring buffer. The text starts hidden, and the ShowFPS
 * binding toggles it. GetAverageFpsOverLastMinute averages only the samples filled so far.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

[RequireComponent (typeof (Text))]
public class FpsDisplay : MonoBehaviour
{
    int frameCount = 0;
    float dt = 0.0f;
    float fps = 0.0f;
    const float updateRate = 1.0f;
    bool firstTimeFilling = true;
    /// <summary>
    /// 60 / 1.0 rounds to 60 slots, one per second, which is one minute of history.
    /// </summary>
    float[] fpsHistory = new float[Mathf.RoundToInt(60f / updateRate)];
    int fpsHistoryIndex = 0;

    void Start()
    {
        GetComponent<Text>().enabled = false;
    }

    void Update()
    {
        ++frameCount;
        dt += Time.unscaledDeltaTime;
        if (dt >= updateRate)
        {
            // For example, 80 frames in 1.3 s gives about 61.5 fps, shown as 62. The leftover 0.3
            // s carries into the next window.
            fps = frameCount / dt;
            frameCount = 0;
            dt = dt % updateRate;
            GetComponent<Text>().text = Mathf.CeilToInt(fps).ToString();

            fpsHistory[fpsHistoryIndex] = fps;
            fpsHistoryIndex = (fpsHistoryIndex + 1) % fpsHistory.Length;
            // Once the index wraps to 0, every slot holds a real sample, and averaging moves on to
            // the full buffer.
            if (fpsHistoryIndex == 0)
                firstTimeFilling = false;
        }

        if (CustomInput.GetButtonDown(Keybinding.ShowFPS))
        {
            GetComponent<Text>().enabled = !GetComponent<Text>().enabled;
        }
    }

    public float GetAverageFpsOverLastMinute()
    {
        // Returns -1 when no sample has been taken yet or god mode is active. Otherwise, during
        // the first minute it averages only the first fpsHistoryIndex entries, so the empty slots
        // don't pull the result down.
        if (fpsHistory.Count() == 0 || (firstTimeFilling && fpsHistoryIndex == 0) || GodMode.GodModeActive)
            return -1;

        return firstTimeFilling ? fpsHistory.Take(fpsHistoryIndex).Average() : fpsHistory.Average();
    }
}
