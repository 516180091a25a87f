/*
 * Shows the selected human's name, thought, status bars, mood and sub-panels. UpdateHuman sets the
 * human and sets up the sub-panels that need it once per selection, and Update then refreshes the
 * bars and the per-frame sub-panels for as long as a human is set. While enabled, the panel
 * registers itself as an escapable menu, and Escape clears the game mode.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CharacterPanel : MonoBehaviour, EscapableMenu
{
    HumanAI human;
    public Text nameText;
    public Text thoughtText;
    public BarPanel healthPanel;
    public BarPanel hungerPanel;
    public BarPanel energyPanel;
    public BarPanel moodPanel;
    public GameObject moodBloomImage;
    public RawImage characterImage;
    public ToggleButton controlModeButton;
    public Button characterInfoButton;
    public GameObject moodPanelIndicator;
    public Text moodPanelTimeText;
    public GameObject effectsExclamationMark;
    public HealthPanel effectPanel;
    public ThoughtPanel thoughtPanel;
    public TraitPanel traitPanel;
    public WishPanel wishPanel;
    public ProfessionPanel professionPanel;
    public CombatSkillPanel combatSkillPanel;
    public CharacterEquipmentPanel equipmentPanel;
    public InfoSelectionPanel infoSelectionPanel;
    public CharacterInfoPanel characterInfoPanel;
    public ExpectationsPanel expectationPanel;
    public PossessionPanel possessionPanel;
    public Color moodBloomLegendary;
    public Color moodBloomTerrible;

    
    // Use this for initialization
    void Start()
    {
        // Pressing the toggle writes the control mode through UpdateControlMode, and Update syncs
        // the toggle back from the human each frame.
        controlModeButton.pressedAction = UpdateControlMode;
        characterInfoButton.onClick.AddListener(ToggleCharacterInfoPanel);
    }



    private void Update()
    {
        if(human == null)
        {
            return; // happens when there is no human selected.
        }

        nameText.text = human.GetFullName();
        thoughtText.text = human.thoughtSet.GetThoughtString(human);
        // Health is divided by maxHealth to give a fraction, while hunger and energy are passed as
        // they are.
        healthPanel.SetProgress(human.health / human.maxHealth, false);

        
        hungerPanel.SetProgress(human.hunger, false);

        energyPanel.SetProgress(human.energy, false);


        UpdateMood(false);

        professionPanel.UpdateHuman(human);

        combatSkillPanel.UpdateHuman(human);

        bool hasExclamation = human.effectSet.HasDeadlyEffect();
        effectsExclamationMark.SetActive(hasExclamation);
        effectPanel.UpdateUI(human);

        equipmentPanel.UpdateUI(human);

        wishPanel.UpdateUI(human);

        expectationPanel.UpdateUI(human);

        controlModeButton.SetIsPressed(human.controlMode == ControlMode.Combat, false);
    }

    /// <summary>
    /// A pressed toggle means Combat, and a released toggle means Civilian.
    /// </summary>
    void UpdateControlMode()
    {
        human.SetControlMode(controlModeButton.isPressed ? ControlMode.Combat : ControlMode.Civilian);
    }

    /// <summary>
    /// A legendary event takes precedence over terrible or bad events. During any of them the bar
    /// is filled and the bloom tinted and shown, and the remaining time replaces the indicator.
    /// Otherwise the bar shows the thought set's percentage.
    /// </summary>
    void UpdateMood(bool immediately)
    {
        bool setBloomActive = false;
        if (human.thoughtSet.legendaryMoodEvent)
        {
            setBloomActive = true;
            moodBloomImage.GetComponent<Image>().color = moodBloomLegendary;
        }
        else if (human.thoughtSet.terribleMoodEvent || human.thoughtSet.badMoodEvent)
        {
            setBloomActive = true;
            moodBloomImage.GetComponent<Image>().color = moodBloomTerrible;
        }
        else
        {
            moodPanel.SetProgress(human.thoughtSet.GetBarPercentage(human), immediately);
            moodBloomImage.SetActive(false);
        }
        moodPanelIndicator.SetActive(!setBloomActive);
        moodPanelTimeText.gameObject.SetActive(setBloomActive);
        if(setBloomActive)
        {
            moodPanel.SetProgress(1f, true);
            moodBloomImage.SetActive(true);
            if(human.thoughtSet.colonistMoodEvent == null)
            {
                // With no colonist event, the time text stays visible and keeps its previous text.
                return;
            }
            // Time left is divided by 60 and rounded up, so 125 gives 2.08, shown as 3.
            moodPanelTimeText.text = Mathf.CeilToInt(human.thoughtSet.colonistMoodEvent.GetTimeLeft()/ 60f).ToString() + " " + Localization.GetText("minutes");
        }
    }


    /// <summary>
    /// Closes the previous human's info panel and sets the mood with the immediate flag, so a newly
    /// selected human's bar is not animated from the old value.
    /// </summary>
    public void UpdateHuman(HumanAI human)
    {
        characterImage.texture = human.iconTexture;
        this.human = human;
        thoughtPanel.UpdateHuman(human);
        equipmentPanel.UpdateHuman(human);
        traitPanel.UpdateHuman(human);
        wishPanel.UpdateHuman(human);
        characterInfoPanel.Exit();

        UpdateMood(true);
        
        possessionPanel.UpdateHuman(human);
    }

    /// <summary>
    /// Init runs only when the toggle opens the panel, using the current human.
    /// </summary>
    public void ToggleCharacterInfoPanel()
    {
        characterInfoPanel.gameObject.SetActive(!characterInfoPanel.gameObject.activeInHierarchy);
        if(characterInfoPanel.gameObject.activeInHierarchy)
        {
            characterInfoPanel.Init(human);
        }
    }

    /// <summary>
    /// Does nothing unless the given human is the one shown.
    /// </summary>
    public void ShowInfoPanelIfHumanSelected(InfoSelectionPanel.InfoMode mode, HumanAI human)
    {
        if(this.human == human)
        {
            infoSelectionPanel.ChangeInfoMode(mode);
        }
    }
    
    /// <summary>
    /// A click on an opaque pixel of the portrait pans the main camera to the human and takes the
    /// click.
    /// </summary>
    public bool CheckMouseClickHitResults(List<RaycastResult> results, PointerEventData ped)
    {
        foreach (RaycastResult r in results)
        {
            if(r.gameObject == characterImage.gameObject && Helper.IsClickOnImageOverOpaque(characterImage.gameObject, ped))
            {
                Camera.main.GetComponent<CameraMovement>().PanToPosition(human.GetPosition());
                return true;
            }
        }
        return false;
    }

    private void OnEnable()
    {
        IngameMainMenuHandler.escapableMenus.Add(this);
    }

    /// <summary>
    /// Returns whether a mode was active. Setting the mode to None makes CanvasHandler's Update
    /// hide this panel.
    /// </summary>
    public bool Escape()
    {
        bool escaped = GameState.Instance.gameMode != GameMode.None;
        GameState.Instance.gameMode = GameMode.None;
        return escaped;
    }

    /// <summary>
    /// Closes the info panel so it is not left open when the panel next opens.
    /// </summary>
    private void OnDisable()
    {
        characterInfoPanel.Exit();
        IngameMainMenuHandler.escapableMenus.Remove(this);
    }
}
