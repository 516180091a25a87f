// Settings, keybindings, language, custom translation and mods from the main menu.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

// A later run of the game on the same data folder: a fresh engine and the game's static state as a
// new process has it (settings, texts and mods are read once per run; the colony's wealth, which
// makes goblin raids stronger, counts from 0).
static class NextRun
{
    /// <summary>
    /// Clears the four types' static fields before Engine.Reset and Program.Start, so the start
    /// reads settings, texts and mods afresh. Passing the returned path back in gives the next run
    /// the same saved data; null gets a new empty temp folder.
    /// </summary>
    public static string Start(string data = null)
    {
        Forget();
        Engine.Reset();
        Engine.persistentDataPath = data ?? Directory.CreateTempSubdirectory("game-tests").FullName;
        Program.Start();
        return Engine.persistentDataPath;
    }

    // A new game through the menu and the crew screen, until the world runs.
    public static string NewGame(string data = null)
    {
        data = Start(data);
        Play.Do("click Canvas/MainMenuCanvas/leftPanel/newGameButton", "click Canvas/continueButton", "click Canvas/continueButton");
        WaitForGame();
        // WaitForGame returns before any Update has run, so two more frames let the scene's
        // objects update before the caller sends keys.
        Play.Do("frames 2");
        return data;
    }

    // Frames until the gameplay scene is there (its objects made, no Update run yet).
    public static void WaitForGame()
    {
        // Gives up after 100 frames; the assert then fails with the scene name that was reached.
        for (int i = 0; i < 100 && Play.Scene != "scene"; i++) Play.Do("frames 1");
        Assert.Equal("scene", Play.Scene);
    }

    // Empties the static fields: collections new, anything else its default; Localization reads
    // the texts on first use while its data is null.
    public static void Forget()
    {
        foreach (Type t in new[] { typeof(SettingsHandler), typeof(Localization), typeof(AssetBundleLoader), typeof(Furniture) })
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
            {
                // && binds tighter than ||, so this is true for value types and for generic types
                // with a public parameterless constructor. A static int becomes 0 and a static
                // Dictionary<,> becomes a new empty one, while a string, array or non-generic
                // class becomes null.
                bool fresh = f.FieldType.IsValueType || f.FieldType.IsGenericType && f.FieldType.GetConstructor(Type.EmptyTypes) != null;
                // const and readonly fields are skipped and keep their values.
                if (!f.IsLiteral && !f.IsInitOnly) f.SetValue(null, fresh ? Activator.CreateInstance(f.FieldType) : null);
            }
        }
        // The loop gives a generic collection field a new empty instance rather than null, so data
        // is nulled again here for Localization to load its texts on first use.
        typeof(Localization).GetField("data", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
    }

    public static T Get<T>(string path) where T : Component => GameObject.Find(path).GetComponent<T>();

    /// <summary>
    /// Reads the label of a button: the Text component on its child named "Text".
    /// </summary>
    public static string Text(string path) => Get<Text>(path + "/Text").text;
}

/// <summary>
/// Each test starts its own run through NextRun. Dispose puts back the Engine.dataPath read when
/// the test's instance was made, which WriteCustomTranslation changes, and clears the statics so no
/// settings, texts or mods carry into the next test.
/// </summary>
public class SettingsTests : IDisposable
{
    const string Menu = "Canvas/MainMenuCanvas/leftPanel/";
    const string Panel = Menu + "settingsPanel/";
    readonly string dataPath = Engine.dataPath;

    public void Dispose()
    {
        Engine.dataPath = dataPath;
        NextRun.Forget();
    }

    // The value the mixer holds for an exposed parameter (the stand-in has no GetFloat).
    static float Mixer(string name)
    {
        AudioMixer mixer = Resources.Load<AudioMixer>("mainAudioMixer");
        // Reads the mixer's private values dictionary by parameter name; a parameter that was
        // never set throws KeyNotFoundException. In these tests slider 50 gives -20 and the
        // default of 1 gives 0.
        return Play.Private<Dictionary<string, float>>(mixer, "values")[name];
    }

    [Fact]
    public void AppliedSettingsAreKeptForTheNextRun()
    {
        string data = NextRun.Start();
        Play.Do("click " + Menu + "settingsButton", "set " + Panel + "graphicsQualityDropdown 2", "set " + Panel + "musicVolume 50", "click " + Panel + "applyButton");
        // Apply closes the panel, and graphicsQuality is stored at once, before any restart.
        Assert.Null(GameObject.Find(Menu + "settingsPanel"));
        Assert.Equal(2, PlayerPrefs.GetInt("graphicsQuality"));

        NextRun.Start(data);
        // Checked before the settings panel is opened, so the stored music volume is applied when
        // the run starts.
        Assert.Equal(-20f, Mixer("MusicVolume"));
        Play.Do("click " + Menu + "settingsButton");
        Assert.Equal(2, NextRun.Get<Dropdown>(Panel + "graphicsQualityDropdown").value);
        Assert.Equal(50f, NextRun.Get<Slider>(Panel + "musicVolume").value);
    }

    [Fact]
    public void VolumeSliderIsHeardAtOnceAndCancelRestoresIt()
    {
        NextRun.Start();
        // No Apply follows: the mixer changes as soon as the slider is set, and the dropdown
        // change lets the test see that Cancel also drops settings that have no audible effect.
        Play.Do("click " + Menu + "settingsButton", "set " + Panel + "totalVolume 50", "set " + Panel + "graphicsQualityDropdown 0");
        Assert.Equal(-20f, Mixer("MasterVolume"));

        Play.Do("click " + Panel + "cancelButton");
        Assert.Equal(0f, Mixer("MasterVolume"));
        // Cancel leaves the stored volume at its default of 1, and the dropdown reopens at its
        // default of 1.
        Assert.Equal(1, PlayerPrefs.GetFloat("totalVolume"));
        Play.Do("click " + Menu + "settingsButton");
        Assert.Equal(1, NextRun.Get<Dropdown>(Panel + "graphicsQualityDropdown").value);
    }

    // A binding the settings API stores is read back by the next run and is the key CustomInput
    // asks for.
    [Fact]
    public void KeybindingIsKeptForTheNextRun()
    {
        string data = NextRun.Start();
        Play.Do("click " + Menu + "settingsButton", "click " + Panel + "keybindingsButton");
        Assert.True(GameObject.Find(Menu + "keybindingsPanel").activeSelf);

        // The panel's UI is bypassed. The pending settings from GetNewSettings are edited,
        // applied, then saved, and Save comes last so the applied binding is what gets written.
        SettingsHandler.GetNewSettings().keybindings[Keybinding.TimePause] = KeyCode.P;
        SettingsHandler.ApplyKeybindingSettings();
        SettingsHandler.Save();

        NextRun.Start(data);
        Assert.Equal(KeyCode.P, SettingsHandler.GetCurrentSettings().keybindings[Keybinding.TimePause]);
        // Only TimePause was changed, so the other bindings keep their defaults.
        Assert.Equal(KeyCode.Alpha1, SettingsHandler.GetCurrentSettings().keybindings[Keybinding.TimeNormal]);
        NextRun.NewGame(data);
        Play.Do("key P");
        Assert.Equal(TimeState.Paused, Play.World<TimeManager>().timeState);
        // Space, pressed while paused, leaves the state Paused, and P pressed again returns it to
        // Normal, so P alone toggles the pause.
        Play.Do("key Space");
        Assert.Equal(TimeState.Paused, Play.World<TimeManager>().timeState);
        Play.Do("key P");
        Assert.Equal(TimeState.Normal, Play.World<TimeManager>().timeState);
    }

    // A stored key name that is no KeyCode makes loading the settings throw.
    [Fact]
    public void BadKeybindingStopsTheSettingsLoading()
    {
        string data = NextRun.Start();
        // Writes an invalid name under the keybinding_<Keybinding> key; the next Start still
        // succeeds, and the failure comes only when the settings are read.
        PlayerPrefs.SetString("keybinding_TimePause", "NoSuchKey");
        NextRun.Start(data);
        Assert.Throws<ArgumentException>(() => SettingsHandler.GetCurrentSettings());
    }

    [Fact]
    public void SettingsOfAnIncompatibleVersionAreReset()
    {
        string data = NextRun.Start();
        PlayerPrefs.SetInt("graphicsQuality", 2);
        // A stored version unlike Application.version makes the next run reset graphicsQuality to
        // 1 and store the current version.
        PlayerPrefs.SetString("version", "0.0.1");
        NextRun.Start(data);
        Assert.Equal(1, SettingsHandler.GetCurrentSettings().graphicsQuality);
        Assert.Equal(Application.version, PlayerPrefs.GetString("version"));
    }

    [Fact]
    public void MenuTextsAreLocalized()
    {
        NextRun.Start();
        Assert.Equal("New game", NextRun.Text(Menu + "newGameButton"));
        // The key "English" returns the same word as its text.
        Assert.Equal("English", Localization.GetText("English"));
    }

    // A translator's files beside the game folder: localization/custom.txt (line 2 the game
    // version, line 4 the language id) and the text files with that id added.
    static void WriteCustomTranslation(string version)
    {
        string game = Directory.CreateTempSubdirectory("game-tests").FullName;
        // dataPath points at Data inside the new folder, so the localization folder sits beside
        // it.
        Engine.dataPath = Path.Combine(game, "Data");
        Directory.CreateDirectory(Path.Combine(game, "localization"));
        File.WriteAllLines(Path.Combine(game, "localization", "custom.txt"), new[] { "custom translation", version, "language id:", "pirate" });
        // Starting from the shipped uiGeneral.json keeps every other key. Only newGame gets a
        // pirate text, and Quit below shows that keys without one fall back to English.
        JObject texts = JObject.Parse(File.ReadAllText(Path.Combine(Engine.resourcesPath, "localization", "uiGeneral.json")));
        texts["newGame"]["pirate"] = "New voyage";
        File.WriteAllText(Path.Combine(game, "localization", "uiGeneral.json"), texts.ToString());
    }

    [Fact]
    public void CustomTranslationIsShown()
    {
        WriteCustomTranslation(Application.version);
        NextRun.Start();
        Assert.Equal("New voyage", NextRun.Text(Menu + "newGameButton"));
        Assert.Equal("Quit", NextRun.Text(Menu + "quitButton"));
        Assert.True(GameObject.Find("Canvas/TranslatorsDashboard").activeSelf);
        Assert.Equal("pirate", Localization.customLanguageId);
    }

    [Fact]
    public void CustomTranslationOfAnotherVersionIsRefused()
    {
        WriteCustomTranslation("0.0.1");
        NextRun.Start();
        Assert.Equal("New game", NextRun.Text(Menu + "newGameButton"));
        // The refused translation leaves the menu in English and puts the mismatch message on the
        // dashboard.
        Assert.Contains("does not match", NextRun.Get<TranslatorsDashboard>("Canvas/TranslatorsDashboard").errorText.text);
    }

    [Fact]
    public void NoModsShowsThePlaceholder()
    {
        string data = NextRun.Start();
        Play.Do("click " + Menu + "modsButton");
        Assert.True(GameObject.Find(Menu + "modOverviewPanel/modPanelPlaceholder").activeSelf);
        // With no mods, modList holds exactly one child.
        Assert.Single(GameObject.Find(Menu + "modOverviewPanel/modList").transform);
        // The test never creates the mods folder, yet it exists after the mods screen is opened.
        Assert.True(Directory.Exists(Path.Combine(data, "mods")));
    }

    [Fact]
    public void ModIsListedMergedAndSwitchedOff()
    {
        string data = NextRun.Start();
        Directory.CreateDirectory(Path.Combine(data, "mods"));
        using (var zip = System.IO.Compression.ZipFile.Open(Path.Combine(data, "mods", "test.ffmod"), System.IO.Compression.ZipArchiveMode.Create))
        {
            // registration.json names the mod and lists testTexts as a localization file, which
            // testTexts.json supplies with one English text.
            var entries = new[] { ("registration.json", "{\"modName\": \"Test Mod\", \"modAuthor\": \"Tester\", \"modVersion\": \"1.0\", \"localizationTexts\": [\"testTexts\"]}"), ("testTexts.json", "{\"modText\": {\"english\": \"From the mod\"}}") };
            foreach ((string name, string text) in entries) using (var w = new StreamWriter(zip.CreateEntry(name).Open())) w.Write(text);
        }
        // Mods are read when a run starts, so only this new run sees the archive.
        NextRun.Start(data);
        Assert.Equal("From the mod", Localization.GetText("modText"));
        Play.Do("click " + Menu + "modsButton");
        ModDetailPanel row = NextRun.Get<ModOverviewPanel>(Menu + "modOverviewPanel").modPanels[0].GetComponent<ModDetailPanel>();
        Assert.Equal("Test Mod", row.titleText.text);
        // The mod is switched off under PlayerPrefs key mod_<modName>. The next run skips it, and
        // modText then has no text.
        Play.Do("click " + Menu + "modOverviewPanel/modList/" + row.name + "/activeToggle", "click " + Menu + "modOverviewPanel/applyButton");
        Assert.Equal(0, PlayerPrefs.GetInt("mod_Test Mod"));

        NextRun.Start(data);
        Assert.Equal("No translation", Localization.GetText("modText"));
    }
}
