/*
 * Holds the player's display, audio, language, input and background options as plain public
 * fields. Reset fills every field with defaults, some of them read from the current screen and the
 * system language, and ends by calling ResetKeybindings. Clone copies the values into a new
 * instance, and GetLanguage turns the stored language string into the Language enum.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class Settings {
    public int graphicsQuality;
    public int resolutionX;
    public int resolutionY;
    public int displayMode;
    public int vsync;
    public float totalVolume;
    public float soundEffectsVolume;
    public float musicVolume;
    public string language;
    public int edgeScrolling;
    public int runningInBackground;
    /// <summary>
    /// Maps each action to a key, and one key may serve several actions: LeftShift serves both
    /// MultipleOrders and HalfGridBuilding.
    /// </summary>
    public Dictionary<Keybinding, KeyCode> keybindings = new Dictionary<Keybinding, KeyCode>();

    public void Reset() {
		graphicsQuality = 1;
        resolutionX = Screen.currentResolution.width;
        resolutionY = Screen.currentResolution.height;
		// displayMode holds a FullScreenMode as its int value, so it must be cast back to
		// FullScreenMode before use.
		displayMode = (int)FullScreenMode.MaximizedWindow;
		vsync = 0;
		totalVolume = 1.0f;
		soundEffectsVolume = 1.0f;
		musicVolume = 1.0f;
		// Only four system languages get their own string, and any other system language falls
		// back to english.
		switch (Application.systemLanguage) {
			case SystemLanguage.German:
                language = "german";
                break;
			case SystemLanguage.French:
                language = "french";
                break;
			case SystemLanguage.Spanish:
                language = "spanish";
                break;
			case SystemLanguage.Portuguese:
                language = "portuges";
                break;
			default:
                language = "english";
                break;
		}
        edgeScrolling = 1;
        runningInBackground = 0;
        ResetKeybindings();
	}

    public void ResetKeybindings() {
        // The indexer adds or overwrites each entry, so actions not listed here keep whatever key
        // they already had.
        keybindings[Keybinding.CameraMoveForward] = KeyCode.W;
        keybindings[Keybinding.CameraMoveBack] = KeyCode.S;
        keybindings[Keybinding.CameraMoveLeft] = KeyCode.A;
        keybindings[Keybinding.CameraMoveRight] = KeyCode.D;
        keybindings[Keybinding.CameraRotate] = KeyCode.Mouse2;
        keybindings[Keybinding.TimePause] = KeyCode.Space;
        keybindings[Keybinding.TimeNormal] = KeyCode.Alpha1;
        keybindings[Keybinding.TimeFast] = KeyCode.Alpha2;
        keybindings[Keybinding.TimeVeryFast] = KeyCode.Alpha3;
        keybindings[Keybinding.Screenshot] = KeyCode.F12;
        keybindings[Keybinding.ShowFPS] = KeyCode.F1;
        keybindings[Keybinding.MultipleOrders] = KeyCode.LeftShift;
        keybindings[Keybinding.FurnitureRotateLeft] = KeyCode.Q;
        keybindings[Keybinding.FurnitureRotateRight] = KeyCode.E;
        keybindings[Keybinding.HalfGridBuilding] = KeyCode.LeftShift;
    }

    public Settings Clone() {
        // keybindings is copied by reference, so the clone and the source share one dictionary,
        // and a rebinding made through either shows in both.
        return new Settings {
            graphicsQuality = graphicsQuality,
            resolutionX = resolutionX,
            resolutionY = resolutionY,
            displayMode = displayMode,
            vsync = vsync,
            totalVolume = totalVolume,
            soundEffectsVolume = soundEffectsVolume,
            musicVolume = musicVolume,
            language = language,
            edgeScrolling = edgeScrolling,
            runningInBackground = runningInBackground,
            keybindings = keybindings
        };
    }

    public Language GetLanguage() {
        try {
            // Parsing ignores case, so "german" matches a member named German. A string with no
            // matching member throws, which is logged here, and the method returns English.
            return (Language)System.Enum.Parse(typeof(Language), language, true);
        }
        catch (System.Exception) {
            MonoBehaviour.print("error parsing " + language);
            return Language.English;
        }
    }
}
