/*
 * Starts a fresh game with Play.NewGame in every test and checks the speed controls, the day
 * cycle, the season change, camera input and the colony settings panel against the managers' own
 * values. Waits are given as fractions of the reported day length or as the reported time to the
 * next season, so the tests follow whatever durations the game uses.
 */
using UnityEngine;
using Xunit;

// Game speed, day and night, seasons, the camera and the colony statistics.
public class TimeTests
{
    [Fact]
    public void SpeedButtonsAndThePauseKeySetTheGameSpeed()
    {
        Play.NewGame();
        Play.Do("click Canvas/timeControls/button2");
        Assert.Equal(TimeState.Fast, Play.World<TimeManager>().timeState);
        // Fast's time scale is kept so the test can check that button3 gives a higher one.
        float fast = Time.timeScale;
        Play.Do("click Canvas/timeControls/button3");
        Assert.True(Time.timeScale > fast);
        Play.Do("key Space", "wait 1");
        Assert.Equal(TimeState.Paused, Play.World<TimeManager>().timeState);
        Assert.Equal(0f, Time.timeScale);
    }

    [Fact]
    public void NightFollowsDayAndANewDayBegins()
    {
        Play.NewGame();
        int days = 0;
        Play.World<DayTimeController>().onDayChanged.AddListener(() => days++);
        Assert.True(DayTimeController.IsDay());
        // Three quarters of a day in is night, and one and a quarter days in is day again, so
        // exactly one day change must have fired.
        Play.PassGameSeconds(DayTimeController.GetDayDuration() * 0.75f);
        Assert.False(DayTimeController.IsDay());
        Play.PassGameSeconds(DayTimeController.GetDayDuration() * 0.5f);
        Assert.True(DayTimeController.IsDay());
        Assert.Equal(1, days);
    }

    [Fact]
    public void TheSeasonChangesAfterItsDays()
    {
        Play.NewGame();
        Assert.Equal(Season.Spring, SeasonManager.GetCurrentSeason());
        Play.Build("appleBasket", 4, 4);
        // Waits ten seconds past the reported remaining time, so the change has surely happened.
        Play.PassGameSeconds(SeasonManager.GetTimeUntilSeasonChange() + 10);
        Assert.Equal(Season.Summer, SeasonManager.GetCurrentSeason());
    }

    [Fact]
    public void CameraKeysMoveTheView()
    {
        Play.NewGame();
        CameraMovement camera = Camera.main.GetComponent<CameraMovement>();
        Vector3 before = camera.GetCameraPos();
        Play.Do("key W");
        Assert.NotEqual(before, camera.GetCameraPos());
        // Turned while the rotate key is held and the mouse moves; zoomed by the wheel.
        Quaternion turned = camera.transform.rotation;
        // Mouse movement alone must not turn the camera; it turns only while Mouse2 is held.
        Play.Do("axis \"Mouse X\" 1", "frames 2");
        Assert.Equal(turned, camera.transform.rotation);
        Play.Do("hold Mouse2", "frames 2", "release Mouse2", "axis \"Mouse X\" 0");
        Assert.NotEqual(turned.eulerAngles.y, camera.transform.rotation.eulerAngles.y);
        float height = camera.transform.position.y;
        // A positive scroll value must lower the camera, which zooms it in.
        Play.Do("axis MouseScrollWheel 1", "frames 2", "axis MouseScrollWheel 0");
        Assert.True(camera.transform.position.y < height);
    }

    [Fact]
    public void ColonySettingsShowTheColonysStatistics()
    {
        Play.NewGame();
        Play.Do("wait 2", "click Canvas/BuildMenuPanel/colonySettings");
        ColonySettingsPanel panel = GameObject.Find("Canvas").GetComponent<CanvasHandler>().colonySettingsPanel;
        Assert.Equal(Localization.GetText("difficulty_1_Title"), panel.difficultyText.text);
        Assert.Equal(Play.World<TimeManager>().GetTotalPlayTimeFormatted(), panel.playtimeText.text);
        Assert.Equal(Furniture.totalWealth.ToString(), panel.wealthText.text);
        // The seed is formatted with group separators, so 1234567 shows as 1,234,567.
        Assert.Equal(Play.World<WorldCreator>().seed.ToString("#,###"), panel.worldSeedText.text);
    }
}
