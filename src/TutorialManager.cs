/*
 * Schedules onboarding tutorials and colony hint notifications from the colony's state. Update
 * first checks a global gate, then walks a fixed priority list of tutorials and returns as soon as
 * TryShowTutorial accepts one. If none is shown, it falls through to HandleNotificationMessages,
 * which runs on its own countdown. The hasUnderstood flags are set through the public notification
 * methods below and stop the matching tutorial. TryShowTutorial enforces a per-type cooldown and a
 * show cap, and resets the global tutorial timer.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(HumanManager))]
[RequireComponent(typeof(IncidentManager))]
[RequireComponent(typeof(TimeManager))]
public class TutorialManager : MonoBehaviour {
    private bool hasUnderstoodCameraRotation;
    private bool hasUnderstoodFood;
    private bool hasUnderstoodHealing;
    private bool hasUnderstoodScience;
    private bool hasUnderstoodMigrants;
    private bool hasUnderstoodBuildConstruction;
    private bool hasUnderstoodProfessions;
    private bool hasUnderstoodLeftClickSelect;
    private bool hasUnderstoodRightClickCommand;
    private bool hasUnderstoodEquipment;
    private bool hasUnderstoodHelpMenu;
    private bool hasUnderstoodFurnitureDragging;

    /// <summary>
    /// Starts at 140 so the 180-second tutorial gate opens about 40 unscaled seconds into play.
    /// </summary>
    public float timeSinceLastTutorial = 140f;


    private List<NotificationItem> notificationItems = new List<NotificationItem>();
    /// <summary>
    /// Unscaled time of the last show for each tutorial type, used for the 720-second per-type
    /// cooldown.
    /// </summary>
    private Dictionary<GameMessageType, float> unscaledTimeOfLastTutorialOfType = new Dictionary<GameMessageType, float>();
    /// <summary>
    /// How many times each type has been shown. A type with a count of 3 or more is never shown
    /// again.
    /// </summary>
    private Dictionary<GameMessageType, int> numberOfTutorialsShown = new Dictionary<GameMessageType, int>();

    /// <summary>
    /// Accumulates scaled delta time, so the tutorial thresholds below come sooner at fast speeds
    /// and stall while paused.
    /// </summary>
    public float timeSinceGameStarted;
    public float timeUntilCheckGameStateForNotifications;

    void Start()
    {
        // Pre-seeding a count of 2 leaves room for just one show before the cap of 3.
        numberOfTutorialsShown[GameMessageType.TutorialDeleteConstruction] = 2;
        // The first notification check waits 25 running seconds, and later checks wait 60.
        timeUntilCheckGameStateForNotifications = 25f;
    }

    void Update()
    {
        timeSinceLastTutorial += Time.unscaledDeltaTime;
        timeSinceGameStarted += Time.deltaTime;
        // Counts down only while the game is not paused, using unscaled time so game speed does
        // not shorten the wait.
        if(Time.timeScale > 0.01f)
        {
            timeUntilCheckGameStateForNotifications -= Time.unscaledDeltaTime;
        }

        // Tutorials need 180 unscaled seconds since the last tutorial and 20 seconds since any
        // message panel message.
        if(timeSinceLastTutorial > 180f && Time.unscaledTime - MessagePanel.GetLastMessageTime() > 20f) {
            bool hasUnderstoodBasicControls = hasUnderstoodLeftClickSelect && hasUnderstoodRightClickCommand;

            // Candidates are tried in this order. A rejected TryShowTutorial (cooldown or cap)
            // lets the next one be tried in the same frame, and the right-click lesson waits until
            // left-click selection is understood.
            if(!hasUnderstoodLeftClickSelect && timeSinceGameStarted > 40f && TryShowTutorial(GameMessageType.TutorialLeftClickSelect, HelpMenu.Page.None)) {
                return;
            }
            if(!hasUnderstoodRightClickCommand && hasUnderstoodLeftClickSelect && timeSinceGameStarted > 90f && TryShowTutorial(GameMessageType.TutorialRightClickCommand, HelpMenu.Page.None)) {
                return;
            }

            // Every other tutorial waits until both click controls are understood.
            if(hasUnderstoodBasicControls) {
                if(!hasUnderstoodHelpMenu && timeSinceGameStarted > 200f && TryShowTutorial(GameMessageType.TutorialHelpMenu, HelpMenu.Page.Basics)) {
                    return;
                }
                if(!hasUnderstoodCameraRotation && timeSinceGameStarted > 130f && TryShowTutorial(GameMessageType.TutorialCameraRotation, HelpMenu.Page.None)) {
                    return;
                }
                if(!hasUnderstoodFood) {
                    // Any colonist with hunger below 0.2 triggers this. The flag is set when
                    // HasBuiltFurniture sees a food container.
                    if(GetComponent<HumanManager>().colonyFaction.GetHumans().Any(x => x.hunger < 0.2f) && TryShowTutorial(GameMessageType.TutorialFood, HelpMenu.Page.None)) {
                        return;
                    }
                }
                if(!hasUnderstoodHealing) {
                    // A health ratio below 0.7 triggers this; for example, 60 of 100 gives 0.6.
                    if(GetComponent<HumanManager>().colonyFaction.GetHumans().Any(x => x.health / x.maxHealth < 0.7f) && TryShowTutorial(GameMessageType.TutorialHealing, HelpMenu.Page.Health)) {
                        return;
                    }
                }
                if(!hasUnderstoodScience && timeSinceGameStarted > 960f) {
                    // Progress summed above zero in any research entry marks science understood
                    // without showing the tutorial.
                    if(ResearchManager.Instance.researchProgress.Any(x => x.Value.Values.Sum() > 0)) {
                        hasUnderstoodScience = true;
                    }
                    else if(TryShowTutorial(GameMessageType.TutorialScience, HelpMenu.Page.Research)) {
                        return;
                    }
                }
                // Migrants waits for the science flag, and building furniture with an attention
                // module ends it.
                if(!hasUnderstoodMigrants && hasUnderstoodScience && timeSinceGameStarted > 2500f && TryShowTutorial(GameMessageType.TutorialMigrants, HelpMenu.Page.Immigration)) {
                    return;
                }
                if(!hasUnderstoodBuildConstruction && timeSinceGameStarted > 300f && TryShowTutorial(GameMessageType.TutorialBuildConstruction, HelpMenu.Page.None)) {
                    return;
                }
                if(!hasUnderstoodProfessions && timeSinceGameStarted > 300f && TryShowTutorial(GameMessageType.TutorialProfessions, HelpMenu.Page.Professions)) {
                    return;
                }
                if(!hasUnderstoodEquipment && timeSinceGameStarted > 360f) {
                    // Shown only once some equipment key has a count above zero.
                    if(GameState.Instance.GetEquipmentKeys().Any(x => GameState.Instance.GetEquipment(x) > 0) && TryShowTutorial(GameMessageType.TutorialEquipment, HelpMenu.Page.None)) {
                        return;
                    }
                }
                if(!hasUnderstoodFurnitureDragging && timeSinceGameStarted > 1550f && TryShowTutorial(GameMessageType.TutorialMovingFurniture, HelpMenu.Page.None)) {
                    return;
                }
            }
        }

        // Reached only when no tutorial was shown this frame, because every successful branch
        // above returns.
        HandleNotificationMessages();
    }

    void HandleNotificationMessages()
    {
        // Skipped within 20 unscaled seconds of a tutorial or while the countdown is still
        // running.
        if(timeSinceLastTutorial <= 20f || timeUntilCheckGameStateForNotifications > 0f)
            return;

        // The countdown restarts before any result, so even when nothing is shown the next check
        // is 60 seconds away.
        timeUntilCheckGameStateForNotifications = 60f;
        // Drops notifications that were closed or destroyed. While any tracked one is still shown,
        // no new hint is added.
        notificationItems.RemoveAll(x => x == null || !x.IsShown());

        if(notificationItems.Count() >= 1)
            return;

        // With under 4 living colonists and no attention drawn, the bonfire hint appears only if
        // no constructable furniture already has an attention module. The method returns either
        // way, so all later hints are skipped.
        if(GetComponent<HumanManager>().colonyFaction.GetLivingHumans().Count() < 4 && GetComponent<AttentionManager>().IsAttentionDrawn() == false) {
            if(FurnitureFactory.GetConstructableFurniture().FirstOrDefault<Furniture>((Furniture x) => x.GetModule<AttentionModule>() != null) == null) {
                NotificationItem bonfireNotification = NotificationPanel.ShowNotification(NotificationMessage.NeedToBuildBonfire, null);
                if(bonfireNotification != null) {
                    notificationItems.Add(bonfireNotification);
                }
            }
            return;
        }

        // With under 3 colonists and attention drawn, the first colonist whose expectations block
        // immigration is attached to the hint. The return happens even if the panel declined to
        // show it.
        if(GetComponent<HumanManager>().colonyFaction.GetLivingHumans().Count() < 3 && GetComponent<AttentionManager>().IsAttentionDrawn()) {
            HumanAI humanWithUnfulfilledExpectations = GetComponent<HumanManager>().colonyFaction.GetLivingHumans().FirstOrDefault<HumanAI>(x => !x.expectations.IsReadyForImmigrants(x));
            if(humanWithUnfulfilledExpectations != null) {
                NotificationItem expectationsNotification = NotificationPanel.ShowNotification(NotificationMessage.UnfulfilledExpectations, humanWithUnfulfilledExpectations);
                if(expectationsNotification != null) {
                    notificationItems.Add(expectationsNotification);
                }
                return;
            }
        }

        if(!ResearchManager.Instance.IsAllUnlocked()) {
            // The bookstand hint needs no constructable producer of scienceCrystal. If the panel
            // returns null, the checks continue.
            if(!FurnitureFactory.GetConstructableFurniture().Any<Furniture>((Furniture x) => x.GetModule<ProductionModule>() != null && x.GetModule<ProductionModule>().GetOutputs().Contains("scienceCrystal"))) {
                NotificationItem bookstandNotification = NotificationPanel.ShowNotification(NotificationMessage.NeedBookstand, null);
                if(bookstandNotification != null) {
                    notificationItems.Add(bookstandNotification);
                    return;
                }
            }
        }

        // The remaining hints follow research setup: no research chosen, then no crystals, then
        // crystals present with zero progress and nothing unlocked yet.
        if(!ResearchManager.Instance.IsAllUnlocked() && ResearchManager.Instance.GetCurrentResearch() == null) {
            NotificationItem selectResearchNotification = NotificationPanel.ShowNotification(NotificationMessage.NeedToSelectResearch, null);
            if(selectResearchNotification != null) {
                notificationItems.Add(selectResearchNotification);
                return;
            }
        }

        if(ResearchManager.Instance.GetCurrentResearch() != null && GameState.Instance.GetResource(Resource.Crystal) < 1) {
            NotificationItem crystalsNotification = NotificationPanel.ShowNotification(NotificationMessage.NeedCrystals, null);
            if(crystalsNotification != null) {
                notificationItems.Add(crystalsNotification);
                return;
            }
        }

        if(ResearchManager.Instance.GetCurrentResearch() != null && GameState.Instance.GetResource(Resource.Crystal) > 0 && ResearchManager.Instance.GetCurrentResearchProgress() == 0 && ResearchManager.Instance.IsNoneUnlocked()) {
            NotificationItem analyzeNotification = NotificationPanel.ShowNotification(NotificationMessage.NeedToAnalyzeCrystals, null);
            if(analyzeNotification != null) {
                notificationItems.Add(analyzeNotification);
                return;
            }
        }
    }

    /// <summary>
    /// Returns false without showing when this type was shown under 720 unscaled seconds ago or has
    /// been shown 3 times. Otherwise it shows the tutorial, records time and count, resets the
    /// global timer and calls BlockBadEvents with 65.
    /// </summary>
    public bool TryShowTutorial(GameMessageType messageType, HelpMenu.Page helpMenuPage=HelpMenu.Page.None)
    {
        if(unscaledTimeOfLastTutorialOfType.ContainsKey(messageType) && (Time.unscaledTime - unscaledTimeOfLastTutorialOfType[messageType]) < 720f) {
            return false;
        }
        if(numberOfTutorialsShown.ContainsKey(messageType) && numberOfTutorialsShown[messageType] >= 3) {
            return false;
        }

        MessagePanel.ShowMessage(messageType, helpMenuPage:helpMenuPage);

        timeSinceLastTutorial = 0f;
        unscaledTimeOfLastTutorialOfType[messageType] = Time.unscaledTime;
        // The count goes from 0 to 1 on the first show, so the third show makes it 3 and locks the
        // type out.
        numberOfTutorialsShown[messageType] = 1 + (numberOfTutorialsShown.ContainsKey(messageType) ? numberOfTutorialsShown[messageType] : 0);

        GetComponent<IncidentManager>().BlockBadEvents(65f);

        // Showing the help menu tutorial counts as understanding it, so Update stops offering it
        // after the first show.
        if(messageType == GameMessageType.TutorialHelpMenu) {
            hasUnderstoodHelpMenu = true;
        }

        return true;
    }

    /// <summary>
    /// The branches are exclusive: furniture with several of these modules sets only the first
    /// matching flag.
    /// </summary>
    public void HasBuiltFurniture(Furniture furniture)
    {
        if(furniture.GetModule<FoodContainerModule>() != null) {
            hasUnderstoodFood = true;
        }
        else if(furniture.GetModule<MedicalContainerModule>() != null) {
            hasUnderstoodHealing = true;
        }
        else if(furniture.GetModule<AttentionModule>() != null) {
            hasUnderstoodMigrants = true;
        }
    }

    public void HasMovedFurniture()
    {
        hasUnderstoodFurnitureDragging = true;
    }

    public void HasBuiltConstruction()
    {
        hasUnderstoodBuildConstruction = true;
    }

    public void RotatedCam()
    {
        hasUnderstoodCameraRotation = true;
    }

    public void HasAssignedProfession()
    {
        hasUnderstoodProfessions = true;
    }

    public void HasSelected()
    {
        hasUnderstoodLeftClickSelect = true;
    }

    public void HasRightClickCommanded()
    {
        hasUnderstoodRightClickCommand = true;
    }

    public void HasOpenedHelpMenu()
    {
        hasUnderstoodHelpMenu = true;
    }

    public void HasEquippedSomething()
    {
        hasUnderstoodEquipment = true;
    }

    /// <summary>
    /// Snapshot of the understood flags and both timers that InitFromSerializable copies back.
    /// </summary>
    [System.Serializable]
    public class Serializable
    {
        public bool hasUnderstoodCameraRotation;
        public bool hasUnderstoodFood;
        public bool hasUnderstoodHealing;
        public bool hasUnderstoodScience;
        public bool hasUnderstoodMigrants;
        public bool hasUnderstoodBuildConstruction;
        public bool hasUnderstoodDeleteConstruction;
        public bool hasUnderstoodProfessions;
        public bool hasUnderstoodHelpMenu;
        public bool hasUnderstoodLeftClickSelect;
        public bool hasUnderstoodRightClickCommand;
        public float timeSinceLastTutorial;
        public float timeSinceGameStarted;
        public Serializable(TutorialManager manager)
        {
            hasUnderstoodCameraRotation = manager.hasUnderstoodCameraRotation;
            hasUnderstoodFood = manager.hasUnderstoodFood;
            hasUnderstoodHealing = manager.hasUnderstoodHealing;
            hasUnderstoodScience = manager.hasUnderstoodScience;
            hasUnderstoodMigrants = manager.hasUnderstoodMigrants;
            hasUnderstoodBuildConstruction = manager.hasUnderstoodBuildConstruction;
            hasUnderstoodProfessions = manager.hasUnderstoodProfessions;
            hasUnderstoodHelpMenu = manager.hasUnderstoodHelpMenu;
            hasUnderstoodLeftClickSelect = manager.hasUnderstoodLeftClickSelect;
            hasUnderstoodRightClickCommand = manager.hasUnderstoodRightClickCommand;
            timeSinceLastTutorial = manager.timeSinceLastTutorial;
            timeSinceGameStarted = manager.timeSinceGameStarted;
        }
    }

    public void InitFromSerializable(TutorialManager.Serializable serial)
    {
        hasUnderstoodCameraRotation = serial.hasUnderstoodCameraRotation;
        hasUnderstoodFood = serial.hasUnderstoodFood;
        hasUnderstoodHealing = serial.hasUnderstoodHealing;
        hasUnderstoodScience = serial.hasUnderstoodScience;
        hasUnderstoodMigrants = serial.hasUnderstoodMigrants;
        hasUnderstoodBuildConstruction = serial.hasUnderstoodBuildConstruction;
        hasUnderstoodProfessions = serial.hasUnderstoodProfessions;
        hasUnderstoodHelpMenu = serial.hasUnderstoodHelpMenu;
        hasUnderstoodLeftClickSelect = serial.hasUnderstoodLeftClickSelect;
        hasUnderstoodRightClickCommand = serial.hasUnderstoodRightClickCommand;
        timeSinceLastTutorial = serial.timeSinceLastTutorial;
        timeSinceGameStarted = serial.timeSinceGameStarted;
    }
}
