/*
 * Drives a two-step setup screen, with world settings first and crew selection second. SetStage
 * records the step, relabels the continue button and shows only that step's panel. Back and
 * Continue each move one step or leave the scene: Back from world settings returns to the main
 * menu, and Continue from crew selection loads the loading screen.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CrewSelectCanvas : MonoBehaviour {
    private enum Stage
    {
        CrewSelect,
        WorldSettings
    };
    private Stage stage;
    public CrewSelectPanel crewSelectPanel;
    public WorldSettingsPanel worldSettingsPanel;
    public Button backButton;
    public Button continueButton;
    public Text continueButtonText;

	void Start () {
		// Opening at world settings sets the button label and hides the crew panel before any
		// click.
		SetStage(Stage.WorldSettings);
		backButton.onClick.AddListener(BackButtonClicked);
		continueButton.onClick.AddListener(ContinueButtonClicked);
	}

	private void SetStage(Stage stage)
	{
	    this.stage = stage;
	    switch (stage) {
	        case Stage.CrewSelect:
	            continueButtonText.text = Localization.GetText("startGame"); 
	            break;
            case Stage.WorldSettings:
                continueButtonText.text = Localization.GetText("continue");
                break;
	    }
	    crewSelectPanel.gameObject.SetActive(stage == Stage.CrewSelect);
	    worldSettingsPanel.gameObject.SetActive(stage == Stage.WorldSettings);
	}

    private void BackButtonClicked()
    {
        if (stage == Stage.WorldSettings)
        {
            // Leaving from the first step unloads this scene and opens the main menu background.
            SceneManager.UnloadSceneAsync("crewSelect");
            SceneManager.LoadScene("mainMenuBackground");
        }
        else if (stage == Stage.CrewSelect)
        {
            SetStage(Stage.WorldSettings);
        }
    }

    private void ContinueButtonClicked()
    {
        if (stage == Stage.CrewSelect)
        {
            // The last step hands off to the loading screen.
            SceneManager.LoadScene("loadingScreen");
        }
        else if (stage == Stage.WorldSettings)
        {
            SetStage(Stage.CrewSelect);
        }
    }
}
