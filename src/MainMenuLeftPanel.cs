using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The menu's button column and the sub-panel it opens (one MainMenuState at a time). The same
/// panel serves the main menu and the in-game menu: new game only in the main menu, save only in a
/// game, and quit leaves a game for the main menu or the main menu for the desktop.
/// </summary>
public class MainMenuLeftPanel : MonoBehaviour
{
    public Button newGameButton;
    public Button saveButton;
    public Button loadButton;
    public Button settingsButton;
    public Button modsButton;
    public Button feedbackButton;
    public Button quitButton;

    /// <summary>
    /// Lists the saves, one SaveDetailPanel row each; in the Save state it also offers a new slot.
    /// </summary>
    public GameObject savePanel;
    public SaveDetailPanel saveRowTemplate;
    public GameObject newSaveRow;
    public InputField newSaveNameInput;
    public Button newSaveButton;
    public Text saveErrorText;

    public SettingsPanel settingsPanel;
    public GameObject keybindingsPanel;
    public ModOverviewPanel modOverviewPanel;
    public FeedbackHandler feedbackHandler;
    public UpdatePanel updatePanel;
    public GameObject customMessagePanel;
    public RawImage customMessageImage;

    private MainMenuState state;
    private List<SaveDetailPanel> saveRows = new List<SaveDetailPanel>();

    private void Start()
    {
        newGameButton.onClick.AddListener(StartNewGame);
        saveButton.onClick.AddListener(() => ChangeMainMenuState(MainMenuState.Save));
        loadButton.onClick.AddListener(() => ChangeMainMenuState(MainMenuState.Load));
        settingsButton.onClick.AddListener(() => ChangeMainMenuState(MainMenuState.Settings));
        modsButton.onClick.AddListener(() => ChangeMainMenuState(MainMenuState.Mods));
        feedbackButton.onClick.AddListener(() => ChangeMainMenuState(MainMenuState.Feedback));
        quitButton.onClick.AddListener(Quit);
        newSaveButton.onClick.AddListener(() => SaveOrLoad(newSaveNameInput.text));

        newGameButton.gameObject.SetActive(!IsIngame());
        saveButton.gameObject.SetActive(IsIngame());
        updatePanel.gameObject.SetActive(false);
        customMessagePanel.SetActive(false);
        saveRowTemplate.gameObject.SetActive(false);
        SetMainMenuStateNothing();
    }

    public bool IsIngame()
    {
        return SceneManager.GetActiveScene().name == "scene";
    }

    /// <summary>
    /// Choosing the state that is already open closes it again.
    /// </summary>
    public void ChangeMainMenuState(MainMenuState state)
    {
        this.state = state == this.state ? MainMenuState.Nothing : state;
        savePanel.SetActive(this.state == MainMenuState.Save || this.state == MainMenuState.Load);
        settingsPanel.gameObject.SetActive(this.state == MainMenuState.Settings);
        keybindingsPanel.SetActive(this.state == MainMenuState.Keybindings);
        modOverviewPanel.gameObject.SetActive(this.state == MainMenuState.Mods);
        feedbackHandler.gameObject.SetActive(this.state == MainMenuState.Feedback);
        if (savePanel.activeSelf)
        {
            FillSaveList();
        }
    }

    public void SetMainMenuStateNothing()
    {
        ChangeMainMenuState(MainMenuState.Nothing);
    }

    /// <summary>
    /// The update notice is shown only when the server knows a version other than this one.
    /// </summary>
    public void SetUpdateInfo(UpdateInfo info)
    {
        updatePanel.gameObject.SetActive(info != null && info.currentVersion != Application.version);
        updatePanel.SetUpdateInfo(info);
    }

    public void SetCustomMessageInfo(CustomMessageInfo info)
    {
        customMessagePanel.SetActive(true);
        customMessageImage.gameObject.SetActive(info.imageTexture != null);
        customMessageImage.texture = info.imageTexture;
    }

    /// <summary>
    /// The crew screen that follows builds a new world, not the last loaded one.
    /// </summary>
    private void StartNewGame()
    {
        GameState.Instance.creatingNewWorld = true;
        SceneManager.LoadScene("crewSelect");
    }

    private void Quit()
    {
        if (IsIngame())
        {
            SceneManager.LoadScene("mainMenuBackground");
        }
        else
        {
            Application.Quit();
        }
    }

    /// <summary>
    /// Newest saves first; each save is listed once even when several compatible versions have it.
    /// </summary>
    private void FillSaveList()
    {
        bool saving = state == MainMenuState.Save;
        foreach (SaveDetailPanel row in saveRows)
        {
            Destroy(row.gameObject);
        }
        saveRows.Clear();
        newSaveRow.SetActive(saving);
        saveErrorText.text = "";
        foreach (string saveName in SaveLoadController.GetExistingSavegames().Distinct().OrderByDescending(x => SaveLoadController.GetExistingSaveDescription(x).dateTime))
        {
            SaveDetailPanel row = Instantiate(saveRowTemplate.gameObject, saveRowTemplate.transform.parent).GetComponent<SaveDetailPanel>();
            row.Init(saveName, saving);
            row.onSaveClicked.AddListener(SaveOrLoad);
            row.gameObject.SetActive(true);
            saveRows.Add(row);
        }
    }

    /// <summary>
    /// Saving writes the running game into the slot and closes the list; loading switches to the
    /// loading screen. A refusal is shown under the list.
    /// </summary>
    private void SaveOrLoad(string saveName)
    {
        string error;
        if (state == MainMenuState.Save)
        {
            error = saveName.Trim() == "" ? Localization.GetText("enterSaveName") : GameObject.FindWithTag("WorldScripts").GetComponent<SaveLoadController>().SaveIntoSlot(saveName);
        }
        else
        {
            error = SaveLoadController.LoadFromSlot(saveName);
        }
        if (error != null)
        {
            saveErrorText.text = error;
            UIAudioSource.PlayAudioClip(UISound.Error);
        }
        else if (state == MainMenuState.Save)
        {
            UIAudioSource.PlayAudioClip(UISound.GameSaved);
            SetMainMenuStateNothing();
        }
    }
}
