/*
 * Drives the settings menu. Start fills each dropdown with localized options and the available
 * screen sizes, then loads the pending settings from SettingsHandler into the controls. Apply
 * copies the controls back into the pending settings, applies and saves them, and reloads the main
 * menu background scene when SettingsHandler asks for a reload outside a game. Cancel reloads the
 * controls from the pending settings, closes the panel and resets sound. The volume sliders write
 * straight into the current settings, so changes are heard before Apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SettingsPanel : MonoBehaviour
{
	public MainMenuLeftPanel mainMenuLeftPanel;
	public Dropdown graphicsQualityDropdown;
	public Dropdown resolutionDropdown;
	public Dropdown displayModeDropdown;
	public Dropdown vsyncDropdown;
	public Slider totalVolume;
	public Slider soundeffectsVolume;
	public Slider musicVolume;
	public Dropdown languageDropdown;
	public Dropdown edgeScrollingDropdown;
	public Dropdown runningInBackgroundDropdown;
	public Button keybindingsButton;
	public Button cancelButton;
	public Button applyButton;
	public List<string> resolutionOptions;

	private void Start()
	{
		// Clearing first leaves only the options added below, which the index mappings in this
		// class rely on.
		graphicsQualityDropdown.ClearOptions();
		resolutionDropdown.ClearOptions();
		displayModeDropdown.ClearOptions();
		vsyncDropdown.ClearOptions();
		languageDropdown.ClearOptions();
		edgeScrollingDropdown.ClearOptions();
		runningInBackgroundDropdown.ClearOptions();

		var texts = new List<string> { "graphicsQualityLow", "graphicsQualityMedium", "graphicsQualityHigh" };
		var graphicOptions = texts.Select(x => Localization.GetText(x)).ToList();
		this.graphicsQualityDropdown.AddOptions(graphicOptions);

		// Only sizes at least 1000 pixels wide are offered, as "WIDTHxHEIGHT" text; Distinct
		// merges a size that Screen.resolutions lists more than once.
		resolutionOptions = Screen.resolutions.Where(x => x.width >= 1000).Select(x => x.width.ToString() + "x" + x.height.ToString()).ToList<string>();
		resolutionOptions = resolutionOptions.Distinct().ToList<string>();
		this.resolutionDropdown.AddOptions(resolutionOptions);

		texts = new List<string> { "windowed", "fullscreen" };
		var displayOptions = texts.Select(x => Localization.GetText(x)).ToList();
		this.displayModeDropdown.AddOptions(displayOptions);

		// In this dropdown and the other on/off dropdowns, index 0 is on and index 1 is off.
		texts = new List<string> { "on", "off" };
		var vsyncOptions = texts.Select(x => Localization.GetText(x)).ToList();
		this.vsyncDropdown.AddOptions(vsyncOptions);

		// Custom is left out, so each dropdown index equals the ordinal of the matching Language
		// value.
		var languages = ((Language[])Enum.GetValues(typeof(Language))).Where(x => x != Language.Custom).Select(x => Localization.GetText(x.ToString())).ToList();
		this.languageDropdown.AddOptions(languages);

		texts = new List<string> { "on", "off" };
		var edgeScrollingOptions = texts.Select(x => Localization.GetText(x)).ToList();
		this.edgeScrollingDropdown.AddOptions(edgeScrollingOptions);

		texts = new List<string> { "on", "off" };
		var runningInBackgroundOptions = texts.Select(x => Localization.GetText(x)).ToList();
		this.runningInBackgroundDropdown.AddOptions(runningInBackgroundOptions);

		totalVolume.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<float>(this.SoundSliderChanged));
		soundeffectsVolume.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<float>(SoundSliderChanged));
		musicVolume.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<float>(SoundSliderChanged));

		keybindingsButton.onClick.AddListener(delegate
		{
			this.mainMenuLeftPanel.ChangeMainMenuState(MainMenuState.Keybindings);
		});

		// This must run after the options are filled, because the resolution lookup searches
		// resolutionOptions.
		ApplySettingsToMenu(SettingsHandler.GetNewSettings());

		this.cancelButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.Cancel));
		this.applyButton.onClick.AddListener(this.Apply);
	}

	private void ApplySettingsToMenu(Settings settings)
	{
		graphicsQualityDropdown.value = settings.graphicsQuality;

		string resolution = settings.resolutionX.ToString() + "x" + settings.resolutionY.ToString();
		// A saved size that isn't in the list falls back to the last offered option.
		if (this.resolutionOptions.Contains(resolution))
		{
			this.resolutionDropdown.value = this.resolutionOptions.IndexOf(resolution);
		}
		else
		{
			this.resolutionDropdown.value = this.resolutionOptions.Count - 1;
		}

		displayModeDropdown.value = settings.displayMode;
		vsyncDropdown.value = settings.vsync;
		// Settings keep volumes from 0 to 1 and the sliders use a hundredfold scale. For example,
		// 0.75 shows as 75.
		totalVolume.value = settings.totalVolume * 100;
		soundeffectsVolume.value = settings.soundEffectsVolume * 100;
		musicVolume.value = settings.musicVolume * 100;
		languageDropdown.value = (int)settings.GetLanguage();
		// Settings store 1 for on, and the dropdown lists on first, so 1 maps to index 0 and 0
		// maps to index 1.
		edgeScrollingDropdown.value = 1 - settings.edgeScrolling;
		runningInBackgroundDropdown.value = 1 - settings.runningInBackground;
	}

	private void ApplyMenuToSettings(Settings settings)
	{
		settings.graphicsQuality = graphicsQualityDropdown.value;
		// Parses the chosen option text. For example, "1920x1080" gives 1920 and 1080.
		settings.resolutionX = int.Parse(resolutionOptions[resolutionDropdown.value].Split('x')[0]);
		settings.resolutionY = int.Parse(resolutionOptions[resolutionDropdown.value].Split('x')[1]);
		settings.displayMode = displayModeDropdown.value;
		settings.vsync = vsyncDropdown.value;
		settings.totalVolume = totalVolume.value / 100;
		settings.soundEffectsVolume = soundeffectsVolume.value / 100;
		settings.musicVolume = musicVolume.value / 100;
		// The index becomes the enum name. For example, index 1 gives "German".
		settings.language = ((Language)languageDropdown.value).ToString();
		settings.edgeScrolling = 1 - edgeScrollingDropdown.value;
		settings.runningInBackground = 1 - runningInBackgroundDropdown.value;
	}

	private void Cancel()
	{
		ApplySettingsToMenu(SettingsHandler.GetNewSettings());
		this.mainMenuLeftPanel.ChangeMainMenuState(MainMenuState.Nothing);
		// Runs after the controls are reset, because the sliders may already have changed the
		// current audio through SoundSliderChanged.
		SettingsHandler.ResetSound();
	}

	private void Apply()
	{
		ApplyMenuToSettings(SettingsHandler.GetNewSettings());
		SettingsHandler.ApplyNewToCurrentSettings(false);
		SettingsHandler.Save();
		// In the main menu, a change that needs a reload restarts the background scene in the new
		// language. In game, the panel just closes.
		if (SettingsHandler.ShouldReloadScene() && !this.mainMenuLeftPanel.IsIngame())
		{
			SettingsHandler.ApplyNewToCurrentSettings(true);
			SceneManager.LoadScene("mainMenuBackground");
		}
		else
		{
			this.mainMenuLeftPanel.ChangeMainMenuState(MainMenuState.Nothing);
		}
	}

	private void SoundSliderChanged(float value)
	{
		// Edits the current settings rather than the pending ones, so audio changes at once. All
		// three sliders share this handler, which ignores its argument and reads every slider.
		Settings settings = SettingsHandler.GetCurrentSettings();
		settings.totalVolume = totalVolume.value / 100;
		settings.soundEffectsVolume = soundeffectsVolume.value / 100;
		settings.musicVolume = musicVolume.value / 100;
		SettingsHandler.ApplyAudioSettings(settings);
	}
}
