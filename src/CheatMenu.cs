/*
 * A debug cheat panel that wires each UI button to a cheat in the game's managers when the
 * component starts. Colony-wide buttons call straight into the game state, research and incident
 * managers. Per-colonist buttons first ask humanManager for the active human, then add a thought,
 * an effect or an event, or knock out or kill that human. The room-info toggle and the logger
 * toggle only switch debug views. Nothing is wired before Start, so the button fields and the
 * manager references must be assigned by then.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CheatMenu : MonoBehaviour
{
    public IncidentManager incidentManager;
    public HumanManager humanManager;
    public IngameDebugger ingameDebugger;
    public GameObject loggerPanel;

    public Button resourcesButton;
    public Button resourcesResetButton;
    public Button unlockEverythingButton;
    public Button researchButton;
    public Button goblinAttackButton;
    public Button infestationButton;
    public Button migrantsSpawnButton;
    public Button traderSpawnButton;
    public ToggleButton roomInfoModeButton;
    public Button loggerToggleButton;

    public Button positiveThoughtButton;
    public Button negativeThoughtButton;
    public Button jobExperienceButton;
    public Button infectWithFluButton;
    public Button hurtLegButton;
    public Button breakLegButton;
    public Button trantrumButton;
    public Button refuseWorkButton;
    public Button destroyFurnitureButton;
    public Button lazyDayButton;
    public Button fulfillWishButton;
    public Button loseConsciousnessButton;
    public Button dieButton;


    /// <summary>
    /// Every listener is attached once, here. No listener is ever removed, so running Start twice
    /// would make each button fire its cheat twice.
    /// </summary>
    private void Start()
    {
        // A method group converted to a delegate binds to the object it is read from, so these
        // buttons keep calling the GameState and ResearchManager instances that exist when Start
        // runs.
        resourcesButton.onClick.AddListener(GameState.Instance.CheatResources);
        resourcesResetButton.onClick.AddListener(GameState.Instance.ResetResources);
        unlockEverythingButton.onClick.AddListener(ResearchManager.Instance.UnlockEverything);
        // One click adds 15 Crystal and 5 Scroll research in two separate calls.
        researchButton.onClick.AddListener(() => {
            ResearchManager.Instance.AddResearch(Resource.Crystal, 15);
            ResearchManager.Instance.AddResearch(Resource.Scroll, 5);
        });
        // The lambda reads incidentManager when clicked. The method-group listeners below bind the
        // manager held at Start.
        goblinAttackButton.onClick.AddListener(() => incidentManager.CheatEnemyAttack(-1));
        infestationButton.onClick.AddListener(incidentManager.CheatInfestation);
        migrantsSpawnButton.onClick.AddListener(incidentManager.CheatMigrants);
        traderSpawnButton.onClick.AddListener(incidentManager.CheatTrader);
        // ToggleButton is driven through its pressedAction rather than an onClick listener.
        // UpdateRoomInfoMode reads the button's state after the press.
        roomInfoModeButton.pressedAction = UpdateRoomInfoMode;
        loggerToggleButton.onClick.AddListener(() => {
            loggerPanel.SetActive(!loggerPanel.activeSelf);
        });
        // The logger starts hidden however the panel was saved in the scene. The toggle above then
        // flips its current activeSelf on each click.
        loggerPanel.SetActive(false);

        // Each per-colonist cheat acts on humanManager.GetActiveHuman(). The thought, experience
        // and effect buttons play the error sound when no human is active.
        positiveThoughtButton.onClick.AddListener(() => {
            HumanAI activeHuman = humanManager.GetActiveHuman();
            if (activeHuman != null)
            {
                activeHuman.thoughtSet.AddThought(new TimedThought(Thought.Type.DebugGood, activeHuman), activeHuman);
            }
            else
            {
                UIAudioSource.PlayAudioClip(UISound.Error);
            }
        });
        negativeThoughtButton.onClick.AddListener(() => {
            HumanAI activeHuman = humanManager.GetActiveHuman();
            if (activeHuman != null)
            {
                activeHuman.thoughtSet.AddThought(new TimedThought(Thought.Type.DebugBad, activeHuman), activeHuman);
            }
            else
            {
                UIAudioSource.PlayAudioClip(UISound.Error);
            }
        });
        jobExperienceButton.onClick.AddListener(() => {
            HumanAI activeHuman = humanManager.GetActiveHuman();
            if (activeHuman != null)
            {
                // Gives 30 points to the colonist's current profession and 30 to Soldier. When the
                // current profession is Soldier, both calls target Soldier.
                activeHuman.profession.AddExperiencePoints(activeHuman.profession.type, 30, activeHuman);
                activeHuman.profession.AddExperiencePoints(ProfessionType.Soldier, 30, activeHuman);
            }
            else
            {
                UIAudioSource.PlayAudioClip(UISound.Error);
            }
        });
        infectWithFluButton.onClick.AddListener(() => {
            HumanAI activeHuman = humanManager.GetActiveHuman();
            if (activeHuman != null)
            {
                // Flu is added as a HealthEffect, while the two leg injuries below use
                // TimedEffect.
                activeHuman.effectSet.AddEffect(new HealthEffect(Effect.Type.Flu), activeHuman);
            }
            else
            {
                UIAudioSource.PlayAudioClip(UISound.Error);
            }
        });
        hurtLegButton.onClick.AddListener(() => {
            HumanAI activeHuman = humanManager.GetActiveHuman();
            if (activeHuman != null)
            {
                activeHuman.effectSet.AddEffect(new TimedEffect(Effect.Type.LegHurt), activeHuman);
            }
            else
            {
                UIAudioSource.PlayAudioClip(UISound.Error);
            }
        });
        breakLegButton.onClick.AddListener(() => {
            HumanAI activeHuman = humanManager.GetActiveHuman();
            if (activeHuman != null)
            {
                activeHuman.effectSet.AddEffect(new TimedEffect(Effect.Type.LegBroken), activeHuman);
            }
            else
            {
                UIAudioSource.PlayAudioClip(UISound.Error);
            }
        });
        // The event cheats build an event for the active human and hand it to
        // incidentManager.CheatEvent. Unlike the buttons above, they do nothing, with no error
        // sound, when no human is active.
        trantrumButton.onClick.AddListener(() => {
            HumanAI activeHuman = humanManager.GetActiveHuman();
            if (activeHuman != null)
            {
                CrazyColonistEvent e = new CrazyColonistEvent(activeHuman);
                incidentManager.CheatEvent(e);
            }
        });
        refuseWorkButton.onClick.AddListener(() => {
            HumanAI activeHuman = humanManager.GetActiveHuman();
            if (activeHuman != null)
            {
                NotWorkingColonistEvent e = new NotWorkingColonistEvent(activeHuman);
                incidentManager.CheatEvent(e);
            }
        });
        destroyFurnitureButton.onClick.AddListener(() => {
            HumanAI activeHuman = humanManager.GetActiveHuman();
            if (activeHuman != null)
            {
                DestroyFurnitureEvent e = new DestroyFurnitureEvent(activeHuman);
                incidentManager.CheatEvent(e);
            }
        });
        lazyDayButton.onClick.AddListener(() => {
            HumanAI activeHuman = humanManager.GetActiveHuman();
            if (activeHuman != null)
            {
                LazyDayEvent e = new LazyDayEvent(activeHuman);
                incidentManager.CheatEvent(e);
            }
        });
        // Silently ignored when no human is active, as are the consciousness and death cheats
        // below.
        fulfillWishButton.onClick.AddListener(() => {
            HumanAI activeHuman = humanManager.GetActiveHuman();
            if (activeHuman != null)
            {
                activeHuman.wishManager.FulfillWish();
            }
        });
        loseConsciousnessButton.onClick.AddListener(() => {
            HumanAI activeHuman = humanManager.GetActiveHuman();
            if (activeHuman != null)
            {
                // considerBlockTime is false, so the cheat knocks the colonist out even while blocked or asleep.
                activeHuman.LoseConsciousness(considerBlockTime: false);
            }
        });
        dieButton.onClick.AddListener(() => {
            HumanAI activeHuman = humanManager.GetActiveHuman();
            if (activeHuman != null)
            {
                activeHuman.Die();
            }
        });
    }

    /// <summary>
    /// Called through pressedAction, so it copies the toggle's current isPressed into the
    /// debugger's room-info mode.
    /// </summary>
    private void UpdateRoomInfoMode()
    {
        ingameDebugger.SetRoomInfoMode(roomInfoModeButton.isPressed);
    }
}
