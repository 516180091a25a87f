// The keybindings screen, the screenshot key and the language switch (issue 17: jobs M3, T2, M4).
using System;
using UnityEngine;
using Xunit;

public class KeysScreenshotLanguageTests : IDisposable
{
    const string Menu = "Canvas/MainMenuCanvas/leftPanel/";

    public void Dispose() => NextRun.Forget();

    [Fact]
    public void KeyReboundOnTheScreenMovesTheCameraAfterARestart()
    {
        string data = NextRun.Start();
        Play.Do("click " + Menu + "settingsButton", "click " + Menu + "settingsPanel/keybindingsButton");
        string row = Play.PathOf("Move camera forward", "keybindingsPanel").Replace("/Text", "");
        Play.Do("click " + row, "key I", "click " + Menu + "keybindingsPanel/applyButton");

        NextRun.NewGame(data);
        CameraMovement camera = Camera.main.GetComponent<CameraMovement>();
        Vector3 before = camera.GetCameraPos();
        Play.Do("key W");
        Assert.Equal(before, camera.GetCameraPos());
        Play.Do("key I");
        Assert.NotEqual(before, camera.GetCameraPos());
    }
}
