/*
 * Drives Unity's global Time.timeScale from a chosen speed state and tracks total play and game
 * time. SetTimeState records the new state, the state it leaves and the unscaled switch time, and
 * Update then eases timeScale from the old scale to the new one over 0.6 seconds. Keys, the toggle
 * button group and ColonyAttacked all go through SetTimeState. That method refuses fast speeds for
 * 15 seconds after an attack.
 */
using UnityEngine;
using UnityEngine.UI;

public class TimeManager : MonoBehaviour
{
    public ToggleButtonGroup timeToggleButtonGroup;
    public ToggleButton fastButton;
    public ToggleButton veryFastButton;

    public TimeState timeState { get; private set; }
    private TimeState beforePauseTimeState = TimeState.Normal;
    private TimeState prevTimeState;
    private float switchTime;

    public GameObject bigRedPauseImage;
    public static float totalPlayTime { get; private set; }
    public static float totalGameTime { get; private set; }

    public const float fastForbiddenDuration = 15f;
    /// <summary>
    /// Starts far in the past so fast speeds are allowed until ColonyAttacked stamps a real time.
    /// </summary>
    private float fastForbiddenTime = -1000f;

    public TimeManager()
    {
        totalPlayTime = 0;
        totalGameTime = 0;
    }

    void Start()
    {
        SetTimeState(TimeState.Normal, fade:false);

        timeToggleButtonGroup.onButtonPressed.AddListener(ButtonSelectionChanged);
    }

    void Update()
    {
        // Frames of 5 unscaled seconds or more, and scaled frames of 0.8 seconds or more, are left
        // out so a stall does not inflate the totals.
        if(Time.unscaledDeltaTime < 5f)
        {
            totalPlayTime += Time.unscaledDeltaTime;
        }
        if(Time.deltaTime < 0.8f)
        {
            totalGameTime += Time.deltaTime;
        }

        // Time.time advances with timeScale, so the 15-second ban does not count down while
        // paused.
        bool fastForbidden = Time.time - fastForbiddenTime < fastForbiddenDuration;
        fastButton.SetIsPressable(!fastForbidden);
        veryFastButton.SetIsPressable(!fastForbidden);

        //Pressing pause while buried in a modal.
        if (ModalManager.IsModal()) {
            Time.timeScale = 0;
            return;
        }

        // t runs from 0 to 1 over 0.6 unscaled seconds, and animdt = 0.5 - 0.5cos(πt) eases in and
        // out. For example, at 0.3 seconds animdt is 0.5, so Normal to VeryFast gives 4*0.5 +
        // 1*0.5 = 2.5.
        if (timeState != prevTimeState) {
            float t = (Time.unscaledTime - switchTime);
            t /= 0.6f;

            float desiredScale = getScaleOfTimeState(timeState);
            float prevScale = getScaleOfTimeState(prevTimeState);
            if (t > 1.0f) {
                prevTimeState = timeState;
                Time.timeScale = desiredScale;
            }
            else {
                float animdt = Mathf.Cos(t * Mathf.PI) * -0.5f + 0.5f;
                Time.timeScale = desiredScale * animdt + prevScale * (1 - animdt);
            }
        } else {
            Time.timeScale = getScaleOfTimeState(timeState);
        }
        
        // Only one key is handled per frame. The pause key returns to the speed saved in
        // beforePauseTimeState.
        if (CustomInput.GetButtonDown(Keybinding.TimePause)) {
            if(timeState != TimeState.Paused) {
                SetTimeState(TimeState.Paused, playerInitiated:true);
            } else {
                SetTimeState(beforePauseTimeState, playerInitiated:true);
            }
        }
        else if (CustomInput.GetButtonDown(Keybinding.TimeNormal)) {
            if (timeState == TimeState.Normal) {
                SetTimeState(TimeState.Paused, playerInitiated:true);
            } else {
                SetTimeState(TimeState.Normal, playerInitiated:true);
            }
        }
        else if (CustomInput.GetButtonDown(Keybinding.TimeFast)) {
            SetTimeState(TimeState.Fast, playerInitiated:true);
        }
        else if (CustomInput.GetButtonDown(Keybinding.TimeVeryFast)) {
            SetTimeState(TimeState.VeryFast, playerInitiated:true);
        }

        // Runs every frame during game over, but only the first call changes anything because
        // SetTimeState returns early on the same state.
        if(GameState.Instance.gameMode == GameMode.GameOver)
        {
            SetTimeState(TimeState.Paused, playerInitiated:false);
        }

        bigRedPauseImage.SetActive(timeState == TimeState.Paused);
    }

    /// <summary>
    /// Ignored in tests and in the editor. Otherwise it starts the fast-speed ban and drops Fast,
    /// VeryFast or Hyperspeed to Normal with a fade.
    /// </summary>
    public void ColonyAttacked()
    {
        if(TestManager.IsRunningTest() || Application.isEditor)
            return;

        fastForbiddenTime = Time.time;
        if(timeState == TimeState.Normal || timeState == TimeState.Paused)
            return;

        SetTimeState(TimeState.Normal);
    }

    public void SetTimeState(TimeState timeState, bool fade=true, bool playerInitiated=false) {
        if(timeState == this.timeState)
        {
            return;//Do nothing, already at state.
        }

        // A fast request inside the ban becomes Normal, with an error sound only for player
        // requests.
        if(Time.time-fastForbiddenTime < fastForbiddenDuration)
        {
            if(timeState == TimeState.Fast || timeState == TimeState.VeryFast)
            {
                timeState = TimeState.Normal;
                if(playerInitiated)
                {
                    UIAudioSource.PlayAudioClip(UISound.Error);
                }
            }
        }

        // Reached only when moving into Paused from another state, so the saved state is never
        // Paused itself.
        if (timeState == TimeState.Paused)
        {
            beforePauseTimeState = this.timeState;
        }

        prevTimeState = this.timeState;
        this.timeState = timeState;
        if (!fade) {
            prevTimeState = timeState;
        }

        switchTime = Time.unscaledTime;

        // The enum value doubles as the button index, and Hyperspeed has no button.
        if (timeState != TimeState.Hyperspeed) {
            timeToggleButtonGroup.SetIsPressed((int)timeState, true, true);
        }
    }

    private float getScaleOfTimeState(TimeState state) {
        switch (state) {
            case TimeState.Paused:
                return 0f;
            case TimeState.Normal:
                return 1f;
            case TimeState.Fast:
                return 2f;
            case TimeState.VeryFast:
                return 4f;
            case TimeState.Hyperspeed:
                return 30f;
        }

        return 1f;
    }

    void ButtonSelectionChanged()
    {
        SetTimeState((TimeState)timeToggleButtonGroup.selectedButton, playerInitiated:true);
    }

    public string GetTotalPlayTimeFormatted()
    {
        // For example, 3725 seconds gives hour 1 and minute floor(125/60) = 2, shown as "1 h, 2
        // min". Under an hour, only minutes appear.
        int hour = Mathf.FloorToInt(totalPlayTime / 3600f);
        int minute = Mathf.FloorToInt((totalPlayTime - hour * 3600) / 60f);
        if(hour == 0)
        {
            return minute + " min";
        }
        return hour + " h, " + minute + " min";
    }

    public float GetTotalGameTime()
    {
        return totalGameTime;
    }

    [System.Serializable]
    public class Serializable
    {
        public float totalPlayTime;
        public float totalGameTime;
        public Serializable(TimeManager manager)
        {
            totalPlayTime = TimeManager.totalPlayTime;
            totalGameTime = TimeManager.totalGameTime;
        }
    }

    public void InitFromSerializable(TimeManager.Serializable serial)
    {
        totalPlayTime = serial.totalPlayTime;
        totalGameTime = serial.totalGameTime;
    }
}
