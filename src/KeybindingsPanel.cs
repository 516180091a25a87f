using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row for each Keybinding with its name and key. A click on a row waits for the next key
/// pressed and sets it in the new settings; apply makes the new keys the ones the game obeys and
/// saves them.
/// </summary>
public class KeybindingsPanel : MonoBehaviour
{
    public MainMenuLeftPanel mainMenuLeftPanel;
    /// <summary>
    /// A row: the button's Text shows the binding's name, its child keyText the key.
    /// </summary>
    public Button rowTemplate;
    public Button applyButton;

    private Dictionary<Keybinding, Text> keyTexts = new Dictionary<Keybinding, Text>();
    // The binding whose row was clicked last, until a key is pressed.
    private Keybinding? waitingBinding;

    private void Start()
    {
        rowTemplate.gameObject.SetActive(false);
        foreach (Keybinding keybinding in Enum.GetValues(typeof(Keybinding)))
        {
            Button row = Instantiate(rowTemplate.gameObject, rowTemplate.transform.parent).GetComponent<Button>();
            row.transform.Find("Text").GetComponent<Text>().text = Localization.GetText("keybinding_" + keybinding);
            keyTexts[keybinding] = row.transform.Find("keyText").GetComponent<Text>();
            row.onClick.AddListener(() => waitingBinding = keybinding);
            row.gameObject.SetActive(true);
        }
        applyButton.onClick.AddListener(Apply);
    }

    private void Update()
    {
        if (waitingBinding != null)
        {
            foreach (KeyCode keyCode in Enum.GetValues(typeof(KeyCode)))
            {
                // The left button clicks the UI, e.g. the button that leaves this screen.
                if (keyCode != KeyCode.Mouse0 && Input.GetKeyDown(keyCode))
                {
                    SettingsHandler.GetNewSettings().keybindings[waitingBinding.Value] = keyCode;
                    waitingBinding = null;
                    break;
                }
            }
        }
        foreach (KeyValuePair<Keybinding, Text> row in keyTexts)
        {
            row.Value.text = row.Key == waitingBinding ? Localization.GetText("pressKey") : Helper.GetKeyCodeName(SettingsHandler.GetNewSettings().keybindings[row.Key]);
        }
    }

    // Leaving the screen ends the wait.
    private void OnDisable()
    {
        waitingBinding = null;
    }

    private void Apply()
    {
        SettingsHandler.ApplyKeybindingSettings();
        SettingsHandler.Save();
        mainMenuLeftPanel.ChangeMainMenuState(MainMenuState.Settings);
    }
}
