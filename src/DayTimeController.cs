using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Runs the time of day as a fraction of the day: 0 is dawn, day light lasts until 0.6, then night
/// until the next dawn. Each new day advances the season calendar.
/// </summary>
public class DayTimeController : MonoBehaviour
{
    /// <summary>
    /// Game seconds of one day at normal speed.
    /// </summary>
    private const float dayDuration = 600f;

    /// <summary>
    /// Where each phase begins, in daily order (Dawn, Midday, Dusk, Night).
    /// </summary>
    private static readonly float[] phaseStarts = { 0f, 0.1f, 0.5f, 0.6f };

    private static DayTimeController instance;

    public UnityEvent onDayChanged = new UnityEvent();
    public UnityEvent onDayTimeChanged = new UnityEvent();

    public DayTime dayTime { get; private set; } = DayTime.Dawn;

    private float time;

    private void Awake()
    {
        instance = this;
    }

    private void Update()
    {
        time += Time.deltaTime / dayDuration;
        if (time >= 1f)
        {
            time -= 1f;
            GetComponent<SeasonManager>().NextDay();
            onDayChanged.Invoke();
        }
        UpdateDayTime();
    }

    private void UpdateDayTime()
    {
        DayTime current = DayTime.Dawn;
        for (int i = 1; i < phaseStarts.Length; i++)
        {
            if (time >= phaseStarts[i])
            {
                current = (DayTime)i;
            }
        }
        if (current != dayTime)
        {
            dayTime = current;
            onDayTimeChanged.Invoke();
        }
    }

    /// <summary>
    /// Jumps to the middle of the given phase, e.g. Night gives 0.8.
    /// </summary>
    public void ForceDayTime(DayTime dayTime)
    {
        int i = (int)dayTime;
        float end = i + 1 < phaseStarts.Length ? phaseStarts[i + 1] : 1f;
        time = (phaseStarts[i] + end) / 2f;
        UpdateDayTime();
    }

    public static float GetDayDuration()
    {
        return dayDuration;
    }

    /// <summary>
    /// Fraction of the current day that has passed, 0 to 1.
    /// </summary>
    public static float GetDayTime()
    {
        return instance.time;
    }

    public static bool IsDay()
    {
        return instance.time < phaseStarts[(int)DayTime.Night];
    }

    /// <summary>
    /// Day light from 0 (night) to 1 (full day): it rises through dawn and falls through dusk, e.g.
    /// halfway through dawn gives 0.5.
    /// </summary>
    public static float GetDayPercentage()
    {
        float t = instance.time;
        if (t < phaseStarts[1])
        {
            return t / phaseStarts[1];
        }
        return Mathf.Clamp01((phaseStarts[3] - t) / (phaseStarts[3] - phaseStarts[2]));
    }

    public void InitFromSerializable(DayTimeController.Serializable serial)
    {
        time = serial.time;
        UpdateDayTime();
    }

    [Serializable]
    public class Serializable
    {
        public float time;

        public Serializable(DayTimeController controller)
        {
            time = controller.time;
        }
    }
}
