/*
 * Creates fresh world settings for a new game and keeps their difficulty in step with a button
 * group. It shows the localized title and description for the selected difficulty.
 */
using UnityEngine;
using UnityEngine.UI;

public class WorldSettingsPanel : MonoBehaviour {
	
	public ToggleButtonGroup difficultyButtonGroup;
	public Text difficultyTitle;
	public Text difficultyDescription;

	void Start() {
		WorldSettings.createGameSettings = new WorldSettings();
		difficultyButtonGroup.onButtonPressed.AddListener(DifficultyChanged);
		// Presses the button that matches the default difficulty of the new settings.
		difficultyButtonGroup.SetIsPressed(WorldSettings.createGameSettings.difficulty, true, true);
	}

	public void DifficultyChanged() {
		// Localization keys are built from the selected button index, for example
		// difficulty_1_Title.
		difficultyTitle.text = Localization.GetText("difficulty_" + difficultyButtonGroup.selectedButton + "_Title");
		difficultyDescription.text = Localization.GetText("difficulty_" + difficultyButtonGroup.selectedButton + "_Desc");
		WorldSettings.createGameSettings.difficulty = difficultyButtonGroup.selectedButton;
	}
}
