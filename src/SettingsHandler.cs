/*
 * Holds two Settings objects: current, which is applied to the game, and new, which holds pending
 * changes and is what Save writes to PlayerPrefs. Every public accessor that checks first loads
 * from PlayerPrefs if needed, and Load ends by applying current to quality, screen, language,
 * background running and audio. ApplyNewToCurrentSettings copies new into current, either fully or
 * field by field, and reapplies it. ShouldReloadScene reports a pending language change.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

// Manages saving, loading and modifying global settings
public class SettingsHandler
{
    static Settings currentSettings;
    static Settings newSettings;

    public static Settings GetCurrentSettings()
    {
        // Loads on first access; Load sets both objects together.
        if (currentSettings == null || newSettings == null) Load();
        return currentSettings;
    }

    public static Settings GetNewSettings()
    {
        if (currentSettings == null || newSettings == null) Load();
        return newSettings;
    }

    public static void ApplyKeybindingSettings()
    {
        if (currentSettings == null || newSettings == null) Load();
        currentSettings.keybindings = newSettings.keybindings;
    }


    public static void ApplyNewToCurrentSettings(bool all = false)
    {
        if (currentSettings == null || newSettings == null) Load();

        if (all)
        {
            // A full apply also carries over the language, which the partial copy below leaves
            // out, so ShouldReloadScene stays true after a partial apply.
            currentSettings = newSettings.Clone();
        }
        else
        {
            currentSettings.graphicsQuality = newSettings.graphicsQuality;
            currentSettings.resolutionX = newSettings.resolutionX;
            currentSettings.resolutionY = newSettings.resolutionY;
            currentSettings.displayMode = newSettings.displayMode;
            currentSettings.vsync = newSettings.vsync;

            currentSettings.totalVolume = newSettings.totalVolume;
            currentSettings.soundEffectsVolume = newSettings.soundEffectsVolume;
            currentSettings.musicVolume = newSettings.musicVolume;

            currentSettings.edgeScrolling = newSettings.edgeScrolling;

            currentSettings.runningInBackground = newSettings.runningInBackground;

            currentSettings.keybindings = newSettings.keybindings;
        }

        ApplySettingsToGame();
    }

    /// <summary>
    /// Copies the volume values from new into current without calling Load or updating the mixer,
    /// so the settings must already be loaded.
    /// </summary>
    public static void ResetSound()
    {
        currentSettings.totalVolume = newSettings.totalVolume;
        currentSettings.soundEffectsVolume = newSettings.soundEffectsVolume;
        currentSettings.musicVolume = newSettings.musicVolume;
    }

    public static void ApplyAudioSettings(Settings settings)
    {
        AudioMixer mixer = Resources.Load<AudioMixer>("mainAudioMixer");
        mixer.SetFloat("MasterVolume", AudioValueTransform(settings.totalVolume));
        mixer.SetFloat("MusicVolume", AudioValueTransform(settings.musicVolume));
        mixer.SetFloat("SFXVolume", AudioValueTransform(settings.soundEffectsVolume));
        // UI sounds share the sound effects volume.
        mixer.SetFloat("UIVolume", AudioValueTransform(settings.soundEffectsVolume));
    }

    static float AudioValueTransform(float value)
    {
        // For inputs from 0 to 1 the result eases from -80 to 0: an input of 1 gives 0, 0.5 gives
        // (1 - 0.25) * 80 - 80 = -20, and 0 gives -80.
        return (1 - (1 - value) * (1 - value)) * 80f - 80f;
    }

    public static void ApplySettingsToGame()
    {

        QualitySettings.SetQualityLevel(currentSettings.graphicsQuality);
        // A saved resolution that the screen does not list is replaced in both objects by the
        // current screen resolution, so the next Save stores a listed size.
        if (Screen.resolutions.Where(x => x.width == currentSettings.resolutionX && x.height == currentSettings.resolutionY).Count() == 0)
        {
            currentSettings.resolutionX = Screen.currentResolution.width;
            currentSettings.resolutionY = Screen.currentResolution.height;
            newSettings.resolutionX = Screen.currentResolution.width;
            newSettings.resolutionY = Screen.currentResolution.height;
        }
        // Any nonzero displayMode requests fullscreen.
        Screen.SetResolution(currentSettings.resolutionX, currentSettings.resolutionY, currentSettings.displayMode != 0);
        QualitySettings.vSyncCount = (currentSettings.vsync != 0 ? 0 : 1);
        // -1 leaves the frame rate to the platform default.
        Application.targetFrameRate = -1;

        // Keeps the current language in Localization in step with the applied settings.
        Localization.SetLanguage(currentSettings.GetLanguage());

        Application.runInBackground = (currentSettings.runningInBackground == 1);

        ApplyAudioSettings(currentSettings);
    }

    static void Load()
    {
        // Stored prefs are kept only if a version key exists and it matches the running version or
        // one listed as compatible. Otherwise every PlayerPrefs key is deleted and the defaults
        // are saved.
        if (!PlayerPrefs.HasKey("version") || (PlayerPrefs.GetString("version") != Application.version && !GlobalConsts.GetCompatibleVersions().Contains(PlayerPrefs.GetString("version"))))
        {
            PlayerPrefs.DeleteAll();

            currentSettings = new Settings();
            currentSettings.Reset();

            newSettings = new Settings();
            newSettings.Reset();
            Save();
        }
        else
        {
            currentSettings = new Settings();
            // Resetting first supplies defaults for anything not read below, such as keybindings
            // with no stored key.
            currentSettings.Reset();

            currentSettings.graphicsQuality = PlayerPrefs.GetInt("graphicsQuality");
            currentSettings.resolutionX = PlayerPrefs.GetInt("resolutionX");
            currentSettings.resolutionY = PlayerPrefs.GetInt("resolutionY");
            currentSettings.displayMode = PlayerPrefs.GetInt("displayMode");
            currentSettings.vsync = PlayerPrefs.GetInt("vsync");
            currentSettings.totalVolume = PlayerPrefs.GetFloat("totalVolume");
            currentSettings.soundEffectsVolume = PlayerPrefs.GetFloat("soundEffectsVolume");
            currentSettings.musicVolume = PlayerPrefs.GetFloat("musicVolume");
            currentSettings.language = PlayerPrefs.GetString("language");

            currentSettings.edgeScrolling = PlayerPrefs.GetInt("edgeScrolling");

            currentSettings.runningInBackground = PlayerPrefs.GetInt("runningInBackground");

            foreach (Keybinding keybinding in currentSettings.keybindings.Keys.ToList())
            {
                if (PlayerPrefs.HasKey("keybinding_" + keybinding.ToString()))
                {
                    string keyCode = PlayerPrefs.GetString("keybinding_" + keybinding.ToString());
                    // Stored names parse ignoring case; a name that matches no KeyCode throws
                    // here.
                    currentSettings.keybindings[keybinding] = (KeyCode) System.Enum.Parse(typeof(KeyCode), keyCode, true);
                }
            }

            // New starts as a clone of current, so no changes are pending after loading.
            newSettings = currentSettings.Clone();
        }

        ApplySettingsToGame();
    }

    public static void Save()
    {
        // The stored version lets Load accept these prefs on the next start.
        PlayerPrefs.SetString("version", Application.version);   // Save version to saves

        PlayerPrefs.SetInt("graphicsQuality", newSettings.graphicsQuality);
        PlayerPrefs.SetInt("resolutionX", newSettings.resolutionX);
        PlayerPrefs.SetInt("resolutionY", newSettings.resolutionY);
        PlayerPrefs.SetInt("displayMode", newSettings.displayMode);
        PlayerPrefs.SetInt("vsync", newSettings.vsync);

        PlayerPrefs.SetFloat("totalVolume", newSettings.totalVolume);
        PlayerPrefs.SetFloat("soundEffectsVolume", newSettings.soundEffectsVolume);
        PlayerPrefs.SetFloat("musicVolume", newSettings.musicVolume);
        PlayerPrefs.SetString("language", newSettings.language);

        PlayerPrefs.SetInt("edgeScrolling", newSettings.edgeScrolling);

        PlayerPrefs.SetInt("runningInBackground", newSettings.runningInBackground);

        foreach (var keybindingKeyValuePair in newSettings.keybindings)
        {
            // Each keybinding is stored under its action name as the KeyCode name, which Load
            // parses back.
            PlayerPrefs.SetString("keybinding_" + keybindingKeyValuePair.Key.ToString(), keybindingKeyValuePair.Value.ToString());
        }
    }

    public static bool ShouldReloadScene()
    {
        // That means new settings require reloading all scene elements like localized text.
        if (currentSettings == null || newSettings == null) Load();
        return currentSettings.language != newSettings.language;
    }
}
