/*
 * The colony settings panel lets the player limit tree cutting, mining and plant gathering to
 * designated spots, and starts or stops designating them. It also shows live colony stats. Awake
 * loads the three "only designated" toggles from GameState's colonySettings and then attaches
 * handlers that write changes back. The add and remove buttons start the designation tool, and the
 * button group stops it once no button is selected. The panel registers itself as an escapable
 * menu while enabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ColonySettingsPanel : MonoBehaviour, EscapableMenu
{
    public TimeManager timeManager;
    public HumanManager humanManager;
    public DesignationComponent designationComponent;
    public WorldCreator worldCreator;
    public ToggleButton cutTreesOnlyDesignatedButton;
    public ToggleButton mineOnlyDesignatedButton;
    public ToggleButton gatherPlantsOnlyDesignatedButton;
    public ToggleButton addCutTreeDesignationButton;
    public ToggleButton removeCutTreeDesignationButton;
    public ToggleButton addMineDesignationButton;
    public ToggleButton removeMineDesignationButton;
    public ToggleButton addGatherPlantDesignationButton;
    public ToggleButton removeGatherPlantDesignationButton;
    public ToggleButtonGroup designationButtonGroup;
    public Text difficultyText;
    public Text playtimeText;
    public Text wealthText;
    public Text happinessText;
    public Text worldSeedText;

    /// <summary>
    /// The toggle states are loaded before their pressedAction handlers are attached, so loading
    /// the saved values does not run UpdateDesignation.
    /// </summary>
    private void Awake()
    {
        cutTreesOnlyDesignatedButton.SetIsPressed(GameState.Instance.colonySettings.ShouldOnlyUseDesignated(Designation.CutTree), false);
        mineOnlyDesignatedButton.SetIsPressed(GameState.Instance.colonySettings.ShouldOnlyUseDesignated(Designation.Mine), false);
        gatherPlantsOnlyDesignatedButton.SetIsPressed(GameState.Instance.colonySettings.ShouldOnlyUseDesignated(Designation.GatherPlant), false);

        cutTreesOnlyDesignatedButton.pressedAction = () => UpdateDesignation(Designation.CutTree, cutTreesOnlyDesignatedButton);
        mineOnlyDesignatedButton.pressedAction = () => UpdateDesignation(Designation.Mine, mineOnlyDesignatedButton);
        gatherPlantsOnlyDesignatedButton.pressedAction = () => UpdateDesignation(Designation.GatherPlant, gatherPlantsOnlyDesignatedButton);

        // Starting an "add" designation also turns on "only designated" for that kind, so newly
        // marked spots take effect. The second argument is true here, unlike the false used when
        // loading in Awake.
        addCutTreeDesignationButton.pressedAction = () =>
        {
            if (addCutTreeDesignationButton.isPressed)
            {
                cutTreesOnlyDesignatedButton.SetIsPressed(true, true);
                designationComponent.StartDesignating(Designation.CutTree, true);
            }
        };
        // Removing designations leaves the "only designated" setting as it is; it only starts the
        // tool in remove mode.
        removeCutTreeDesignationButton.pressedAction = () =>
        {
            if (removeCutTreeDesignationButton.isPressed)
            {
                designationComponent.StartDesignating(Designation.CutTree, false);
            }
        };

        addMineDesignationButton.pressedAction = () =>
        {
            if (addMineDesignationButton.isPressed)
            {
                mineOnlyDesignatedButton.SetIsPressed(true, true);
                designationComponent.StartDesignating(Designation.Mine, true);
            }
        };
        removeMineDesignationButton.pressedAction = () =>
        {
            if (removeMineDesignationButton.isPressed)
            {
                designationComponent.StartDesignating(Designation.Mine, false);
            }
        };

        addGatherPlantDesignationButton.pressedAction = () =>
        {
            if (addGatherPlantDesignationButton.isPressed)
            {
                gatherPlantsOnlyDesignatedButton.SetIsPressed(true, true);
                designationComponent.StartDesignating(Designation.GatherPlant, true);
            }
        };
        removeGatherPlantDesignationButton.pressedAction = () =>
        {
            if (removeGatherPlantDesignationButton.isPressed)
            {
                designationComponent.StartDesignating(Designation.GatherPlant, false);
            }
        };

        // The group listener handles deselection: when no add or remove button is selected,
        // designating stops.
        designationButtonGroup.onButtonPressed.AddListener(DesignationButtonGroupChanged);
        // The layout is rebuilt now and again in Start, after the seed text has been filled in and
        // may have changed width.
        LayoutRebuilder.ForceRebuildLayoutImmediate(gameObject.GetComponent<RectTransform>());
    }

    private void Start()
    {
        // The "#,###" format adds group separators, e.g. 1234567 gives "1,234,567" under an
        // English culture. A seed of 0 formats as an empty string, because "#" placeholders print
        // no zero digits.
        worldSeedText.text = worldCreator.seed.ToString("#,###");
        LayoutRebuilder.ForceRebuildLayoutImmediate(gameObject.GetComponent<RectTransform>());
    }

    private void OnEnable()
    {
        // Resets the designation group each time the panel opens, then joins the escapable menus
        // until OnDisable removes it.
        designationButtonGroup.SetIsNonePressed(false);
        IngameMainMenuHandler.escapableMenus.Add(this);
    }

    /// <summary>
    /// A selectedButton below zero means no button in the group is pressed.
    /// </summary>
    private void DesignationButtonGroupChanged()
    {
        if (designationButtonGroup.selectedButton < 0)
        {
            designationComponent.StopDesignating();
        }
    }

    private void UpdateDesignation(Designation designation, ToggleButton button)
    {
        GameState.Instance.colonySettings.SetOnlyUseDesignated(designation, button.isPressed);
    }

    /// <summary>
    /// These stats are refreshed every frame. Happiness is cast to int, which truncates, e.g. 72.9
    /// shows as "72".
    /// </summary>
    private void Update()
    {
        // The localization key is built from the difficulty value, e.g. "difficulty_" + value +
        // "_Title".
        difficultyText.text = Localization.GetText("difficulty_" + GameState.Instance.worldSettings.difficulty + "_Title");
        playtimeText.text = timeManager.GetTotalPlayTimeFormatted();
        wealthText.text = Furniture.totalWealth.ToString();
        happinessText.text = ((int)humanManager.GetCurrentHappiness()).ToString();
    }

    /// <summary>
    /// Escape clears the current game mode, such as an active designation tool. It returns true
    /// only when a mode other than None was actually cleared.
    /// </summary>
    public bool Escape()
    {
        bool wasNotNone = GameState.Instance.gameMode != GameMode.None;
        GameState.Instance.gameMode = GameMode.None;
        return wasNotNone;
    }

    private void OnDisable()
    {
        IngameMainMenuHandler.escapableMenus.Remove(this);
    }
}
