/*
 * Keeps a toggle button group in step with the global game mode and turns presses into mode
 * changes. Button 0 opens the household build panel, button 1 the construction panel and button 2
 * colony settings, while deselecting all buttons leaves either mode.
 */
using UnityEngine;

[RequireComponent(typeof(ToggleButtonGroup))]
public class BuildMenuPanel : MonoBehaviour
{
    public ToggleButton settingsButton;
    public BuildComponent buildComponent;

    void Start()
    {
        GetComponent<ToggleButtonGroup>().onButtonPressed.AddListener(ButtonPressed);
    }

    private void Update()
    {
        // Runs every frame, so the pressed button follows the mode even when the mode is changed
        // elsewhere; in ColonySettings the group is left as it is.
        if (GameState.Instance.gameMode != GameMode.Build && GameState.Instance.gameMode != GameMode.ColonySettings)
        {
            GetComponent<ToggleButtonGroup>().SetIsNonePressed(true);
        }
        else if(GameState.Instance.gameMode == GameMode.Build)
        {
            BuildSelectPanelMode panelMode = buildComponent.buildSelectPanelMode;
            if(panelMode == BuildSelectPanelMode.Household)
            {
                GetComponent<ToggleButtonGroup>().SetIsPressed(0, true, false);
            }
            else
            {
                GetComponent<ToggleButtonGroup>().SetIsPressed(1, true, false);
            }
        }
    }

    private void ButtonPressed()
    {
        int index = GetComponent<ToggleButtonGroup>().selectedButton;

        // A negative index means no button is selected; only the build and settings modes are
        // reset, so any other active mode is left alone.
        if (index < 0)
        {
            if (GameState.Instance.gameMode == GameMode.Build || GameState.Instance.gameMode == GameMode.ColonySettings)
            {
                GameState.Instance.gameMode = GameMode.None;
            }
        }
        else if (index == 0)
        {
            buildComponent.OpenBuildPanel(BuildSelectPanelMode.Household);
        }
        else if (index == 1)
        {
            buildComponent.OpenBuildPanel(BuildSelectPanelMode.Construction);
        }
        else if (index == 2)
        {
            GameState.Instance.gameMode = GameMode.ColonySettings;
        }
    }
}
