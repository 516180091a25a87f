using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Saves a picture of the screen on the Screenshot key into the screenshots folder of the
/// persistent data folder, one file per shot named after the time it was taken.
/// </summary>
public class ScreenshotTaker : MonoBehaviour
{
    void Update()
    {
        if (CustomInput.GetButtonDown(Keybinding.Screenshot))
        {
            string folder = Path.Combine(Application.persistentDataPath, "screenshots");
            Directory.CreateDirectory(folder);
            ScreenCapture.CaptureScreenshot(Path.Combine(folder, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff") + ".png"));
            UIAudioSource.PlayAudioClip(UISound.Screenshot);
        }
    }
}
