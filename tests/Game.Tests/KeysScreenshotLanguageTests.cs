// The keybindings screen, the screenshot key and the language switch.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class KeysScreenshotLanguageTests : IDisposable
{
    const string Menu = "Canvas/MainMenuCanvas/leftPanel/";

    /// <summary>
    /// xUnit disposes the class after each test, so every test ends with NextRun.Forget whatever
    /// its outcome.
    /// </summary>
    public void Dispose() => NextRun.Forget();

    [Fact]
    public void KeyReboundOnTheScreenMovesTheCameraAfterARestart()
    {
        // The returned string is handed to NewGame so the restarted run begins from what this run
        // saved.
        string data = NextRun.Start();
        Play.Do("click " + Menu + "settingsButton", "click " + Menu + "settingsPanel/keybindingsButton");
        // PathOf finds the label text inside keybindingsPanel; cutting "/Text" gives the row that
        // waits for a key when clicked.
        string row = Play.PathOf("Move camera forward", "keybindingsPanel").Replace("/Text", "");
        Play.Do("click " + row, "key I", "click " + Menu + "keybindingsPanel/applyButton");

        NextRun.NewGame(data);
        CameraMovement camera = Camera.main.GetComponent<CameraMovement>();
        Vector3 before = camera.GetCameraPos();
        Play.Do("key W");
        // Assert.Equal uses Vector3.Equals, which compares exactly, not the approximate ==, so any
        // movement at all fails it.
        Assert.Equal(before, camera.GetCameraPos());
        Play.Do("key I");
        Assert.NotEqual(before, camera.GetCameraPos());
    }

    // A left click is no key, and leaving the screen ends the wait: "Show FPS" keeps F1.
    [Fact]
    public void WaitingRowKeepsItsKeyWhenTheScreenIsLeftWithAClick()
    {
        NextRun.Start();
        Play.Do("click " + Menu + "settingsButton", "click " + Menu + "settingsPanel/keybindingsButton");
        string row = Play.PathOf("Show FPS", "keybindingsPanel").Replace("/Text", "");
        // The row is clicked to start waiting, then a left click lands on the panel and the screen
        // is left and reopened, so F1 must have survived both the click and the exit.
        Play.Do("click " + row, "click " + Menu + "keybindingsPanel", "click " + Menu + "settingsButton", "click " + Menu + "settingsPanel/keybindingsButton");
        Assert.Contains(row + "/keyText: F1\n", Play.Screen());
    }

    [Fact]
    public void ScreenshotKeyWritesAPictureWithItsSound()
    {
        NextRun.NewGame();
        Play.Do("key F12");
        // Assert.Single needs the screenshots folder to hold exactly one PNG, so one key press
        // must write exactly one picture into an otherwise empty folder.
        Assert.Single(Directory.GetFiles(Path.Combine(Engine.persistentDataPath, "screenshots"), "*.png"));
        // The private lastPlayFrame map of the UIAudioSource has a key for each sound played, so a
        // Screenshot key proves the sound went out.
        var played = Play.Private<Dictionary<UISound, int>>(GameObject.Find("Environment").GetComponent<UIAudioSource>(), "lastPlayFrame");
        Assert.Contains(UISound.Screenshot, played.Keys);
    }

    // The crew screen's colonist has a German surname, not the fallback "Wilhelm Wilhelm".
    [Fact]
    public void GermanIsShownAtOnceAndAfterARestartWithColonistsNames()
    {
        string data = NextRun.Start();
        // Dropdown index 1 picks German, which the next assert checks on the main menu at once,
        // before any restart.
        Play.Do("click " + Menu + "settingsButton", "set " + Menu + "settingsPanel/languageDropdown 1", "click " + Menu + "settingsPanel/applyButton");
        Assert.Equal("Neues Spiel", NextRun.Text(Menu + "newGameButton"));

        NextRun.Start(data);
        Assert.Equal("Einstellungen", NextRun.Text(Menu + "settingsButton"));
        Play.Do("click " + Menu + "newGameButton", "click Canvas/continueButton");
        // The regex accepts only these German surnames at the end of the name, which rules out the
        // fallback name.
        Assert.Matches(" (Becker|Wagner|Fischer|Jäger|Müller|Töpfer|Schmidt|Weber)$", NextRun.Get<UnityEngine.UI.Text>("Canvas/crewSelectPanel/nameText").text);
    }
}
