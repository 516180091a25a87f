/*
 * Simulates one person in the world: needs that drain over time, health and consciousness, a queue
 * of tasks carried out through micro-interactions, animation and sound hooks, furniture ownership,
 * daily pay, and save/load. The constructor builds the avatar and the helper objects. EarlyStart
 * creates the particles, progress bar, smiley and selection marker and starts the first queued
 * task. Start subscribes to day changes. Each frame, CustomUpdate drains hunger and energy,
 * advances the task at the head of currentInteractions, lets the decision maker act, and refreshes
 * emotions and overlays. The class also acts as a position controller for a human it carries.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Besides being a person, the class acts as a HumanPositionController. positionControlledHuman is
/// the human it controls, and DoesControlForceRagdoll makes that human ragdolled while this one is
/// alive, conscious and in a carrying interaction.
/// </summary>
public class HumanAI : HumanPositionController, IAudioPlayer, Referenceable, InteractableHolder, ITransformObject, Validatable
{
    public CanvasHandler canvas;
    public GameObject starParticles;
    public GameObject iconStarParticles;
    public GameObject sleepParticles;
    public GameObject stinkParticles;
    /// <summary>
    /// Instantiated under the canvas in EarlyStart. UpdateProgressbar shows it only for colony
    /// members, and StopSpecificTask hides it again whenever a task stops.
    /// </summary>
    GameObject progressbar;
    GameObject floatingName;
	ThoughtBubble floatingThoughtBubble;
	public GameObject selectionMarker;

    public HumanManager humanManager;

    /// <summary>
    /// Gates CustomUpdate and UpdateParticlePositions. Both touch the particles, progress bar and
    /// marker that only exist once EarlyStart has run.
    /// </summary>
    bool earlyStartFinished;
    /// <summary>
    /// Counts frames after EarlyStart. Only the value 2 triggers work: the one-time layer fix for
    /// the icon particles and the appearance validation.
    /// </summary>
    int updateCount = 0;
    public GameObject smiley { get; private set; }
	
    public HumanMonoBehaviour monoBehaviour;
    public HumanPersonalInfo personalInfo;
    public HumanType humanType;
    public string firstName { get; private set; }
    public string lastName { get; private set; }
    public Gender gender { get; private set; }
    public Profession profession;
    public TraitSet traitSet = new TraitSet();
    public EffectSet effectSet;
    public ThoughtSet thoughtSet;
    public ExpectationSet expectations = new ExpectationSet();
    public WishManager wishManager;
    public Faction faction { get; private set; }
    public Appearance appearance;
    public EquipmentSet equipmentSet = new EquipmentSet();
	public HumanInventory inventory = new HumanInventory();
    public PossessionSet possessionSet { get; private set; } = new PossessionSet();
    public HumanInteractable interactable;
    public HumanNavigation humanNavigation;
    public Ragdoll ragdoll;
    public DecisionMaker decisionMaker;

    public GameEvent controllingGameEvent { get; private set; }

    /// <summary>
    /// A value of -1 means no ID has been assigned yet. EarlyStart then draws one from GameState,
    /// while InitFromSerializable overwrites it with the saved ID. Interaction locks compare
    /// against this value.
    /// </summary>
    long ID = -1;
    public float health = 100;
    public float maxHealth = 100;
    /// <summary>
    /// Hunger is drained by CustomUpdate down to a floor of -0.12. Values at or below -0.11 add the
    /// Starving effect. AddAttribute caps it at 1.
    /// </summary>
    public float hunger = 1;
    public float energy = 1;
    public bool alive = true;
    public bool conscious = true;
    public bool buried = false;
    public bool asleep = false;
    /// <summary>
    /// Seconds during which LoseConsciousness(true) has no effect. It is counted down only while
    /// conscious. GainConsciousness sets it to 200, and so does a knockout attempt on a sleeping
    /// human.
    /// </summary>
    public float unconsciousBlockTime;
    public ControlMode controlMode { get; private set; }
    public FoodRation foodRation { get; private set; }
    /// <summary>
    /// Coins paid per day, indexed by paymentLevel. For example, level 4 costs 20 coins on each
    /// DayChanged.
    /// </summary>
    public static readonly int[] paymentLevelCoins = new int[] { 0, 2, 5, 10, 20, 50, 100 };
    public int paymentLevel { get; private set; } // 0 - 6
    /// <summary>
    /// Stays -1 until the first DayChanged records the level that was actually paid.
    /// </summary>
    public int lastPaydayLevel { get; private set; } = -1;
    public int partyPoints = 0;


	/// <summary>
	/// The controller that currently places this human (a holder, a carrier).
	/// positionControlledHuman below is the reverse link, used when this human is the one
	/// controlling another.
	/// </summary>
	public HumanPositionController positionController;
	public HumanAI positionControlledHuman;

	/// <summary>
	/// Each of these sets works as a flag with several independent sources. Any object is added as
	/// a reason, and the flag holds while the set is non-empty. This lets each source remove only
	/// its own key. WillWorkAutomatically, IsLazy, IsControllable and DoesAttackFriends read them.
	/// </summary>
	public HashSet<object> wontWorkReasons = new HashSet<object>();
	public bool isLeadingPartnerInteraction { get; private set; } = false;
    public float leadingTime { get; private set; } = 0;
	public HashSet<object> lazyReasons = new HashSet<object>();
	public HashSet<object> uncontrollableReasons = new HashSet<object>();
	public HashSet<object> attacksFriendsReasons = new HashSet<object>();
    /// <summary>
    /// Weight of animator layer 1, the face layer. CustomUpdate eases it toward
    /// faceControlTargetValue at 0.7 per second, so a full switch from 1 to 0 takes about 1.4
    /// seconds.
    /// </summary>
    float faceControlValue = 1.0f;
    float faceControlTargetValue = 1.0f;

    /// <summary>
    /// Countdown to the next ambient sound check. It is reset to a random 10 to 29 seconds each
    /// time it runs out.
    /// </summary>
    float timeToSoundEffect = 0;
    EmontionalState emotionalState;

    public GameObject avatarObject;
    public HumanAvatar avatar;
    public GameObject iconHuman;
    public GameObject iconHumanAvatar;
    public RenderTexture iconTexture;

    InteractionChainPanel interactionChainPanel;
    /// <summary>
    /// The task queue. Index 0 is the active task and later entries wait their turn.
    /// DecomposeCurrentInteraction turns the head into currentMicroInteraction, and
    /// FinishCurrentTask removes it.
    /// </summary>
    List<InteractionInfo> currentInteractions = new List<InteractionInfo>();
    /// <summary>
    /// The running step of the head task. Each Handle call returns the next step. Once it becomes
    /// null, HandleTasks finishes the task on the following frame.
    /// </summary>
    public YieldMicroInteraction currentMicroInteraction;
    /// <summary>
    /// Time.time when a task that is not a continuation or subtask was started.
    /// GetWorkingOnCurrentTaskTime therefore measures from the start of a whole chain.
    /// </summary>
    float lastNewTaskDecomposeTime;
    /// <summary>
    /// Set by a non-forced FinishCurrentTask. While it is true, HandleTasks does nothing but wait
    /// for the default animation state before starting the next task.
    /// </summary>
    bool isFinishingTaskAndWaitingForAnimationToFinish;
    /// <summary>
    /// Set to 90 seconds when the player aborts an idle interaction, then counted down in
    /// CustomUpdate. While it is positive, GetTalkativeScore returns 0.
    /// </summary>
    public float idleInteractionForbiddenTimer = 0;

    public UnityEvent onInteractionStarted = new UnityEvent();
    public UnityEvent onFinishedDestruction = new UnityEvent();
    public NameChangeEvent onNameChanged = new NameChangeEvent();
    public UpdateCharacterUIEvent onShouldUpdateUI = new UpdateCharacterUIEvent();
    public SalaryEvent onSalaryPaid = new SalaryEvent();
    public EnemyKnockedOutEvent onEnemyKnockedOut = new EnemyKnockedOutEvent();
    public List<MealInfo> mealHistory = new List<MealInfo>();


    /// <summary>
    /// At most one owned module per category. An entry may hold null after a release, or after
    /// GetOwnedStuff finds that the furniture is no longer valid.
    /// </summary>
    private Dictionary<OwnershipCategory, OwnershipModule> ownedStuff = new Dictionary<OwnershipCategory, OwnershipModule>();
    public UnityEvent onBedroomChanged = new UnityEvent();
    public UnityEvent onFactionChanged = new UnityEvent();

    /// <summary>
    /// The effects module temporarily switched on by StartControllingEffect. ClearControlledEffects
    /// switches it off whenever a task stops.
    /// </summary>
    EffectsModule controlledEffects;
    AssetReferences assetReferences;

    /// <summary>
    /// The monobehaviour is linked to this instance first. After that the avatar is built and the
    /// Ragdoll, NavMeshAgent and NavMeshObstacle components are taken from the same GameObject, so
    /// all of them must be present on it.
    /// </summary>
    public HumanAI(HumanMonoBehaviour monoBehaviour, GameObject avatarTemplate)
    {
        this.monoBehaviour = monoBehaviour;
        monoBehaviour.Init(this);

        SetupAvatar(avatarTemplate);

        ragdoll = monoBehaviour.GetComponent<Ragdoll>();
        humanNavigation = new HumanNavigation(this, monoBehaviour.GetComponent<NavMeshAgent>(), monoBehaviour.GetComponent<NavMeshObstacle>());
        foodRation = FoodRation.Normal;
        effectSet = new EffectSet();
        thoughtSet = new ThoughtSet(this);
        wishManager = new WishManager(this);
    }

    public void EarlyStart(AssetReferences assetTemplates)
    {
        assetReferences = assetTemplates;

        // A loaded human already carries its saved ID, and only a fresh one gets a new ID here.
        if (ID < 0)
        {
            ID = GameState.Instance.GetNextID();
        }

        // The ragdoll and agent state is settled before the decision maker exists. A human that is
        // loaded unconscious or carried starts out limp.
        UpdateRagdollEnabled();
        decisionMaker = new DecisionMaker(this);

        starParticles = UnityEngine.Object.Instantiate(assetTemplates.starParticles, monoBehaviour.transform);

        if (iconHuman != null)
        {
            iconStarParticles = UnityEngine.Object.Instantiate(assetTemplates.starParticles, iconHuman.transform);
            // The icon copy sits 1.7 units above the icon human and is scaled to 0.7. On the
            // second update frame its layer is switched to match the icon, so only the icon camera
            // layer renders it.
            iconStarParticles.transform.position = iconHuman.transform.position + new Vector3(0, 1.7f, 0);
            iconStarParticles.transform.localScale = Vector3.one * 0.7f;
        }

        sleepParticles = UnityEngine.Object.Instantiate(assetTemplates.sleepParticles, monoBehaviour.transform);
        stinkParticles = UnityEngine.Object.Instantiate(assetTemplates.stinkParticles, monoBehaviour.transform);

        progressbar = Resources.Load<GameObject>("misc/ingameProgressbar");
		
		// Requires the canvas to have children named "progressbars" and "smileys". The bar stays
		// hidden until UpdateProgressbar is called.
		progressbar = UnityEngine.Object.Instantiate(progressbar, canvas.transform.Find("progressbars"));
		progressbar.SetActive(false);
        smiley = Resources.Load<GameObject>("misc/smiley");
        smiley = UnityEngine.Object.Instantiate(smiley, canvas.transform.Find("smileys"));
        smiley.GetComponent<Smiley>().targetHuman = this;

		selectionMarker = UnityEngine.Object.Instantiate(assetTemplates.characterMarker, monoBehaviour.transform);
		// The marker floats 2.2 units above the root and faces the camera through Billboard. It
		// stays hidden until SetIsSelected(true).
		selectionMarker.transform.localPosition = new Vector3(0, 2.2f, 0);
		selectionMarker.AddComponent<Billboard>();
		selectionMarker.SetActive(false);

        thoughtSet.Start();
        // The same appearance goes onto both the world avatar and the icon avatar so they match. A
        // human without an appearance keeps the template look.
        if (appearance != null)
        {
            appearance.Apply(avatarObject);
            appearance.Apply(iconHumanAvatar);
        }

        SetupInteractable();
        humanNavigation.Start();

		// Resets every animator flag and then starts whatever task is already at the head of the
		// queue, for example one restored from a save.
		ClearAnimationState();
        DecomposeCurrentInteraction();

        // Set last so that CustomUpdate never runs against half-created particles or UI.
        earlyStartFinished = true;
        Log("early start finished");
    }

    public void Start()
    {
        wishManager.Start();
        possessionSet.Start(this);


        // Paired with the RemoveListener in OnDestroy. Both look up the DayTimeController on the
        // object tagged "WorldScripts".
        GameObject.FindWithTag("WorldScripts").GetComponent<DayTimeController>().onDayChanged.AddListener(DayChanged);

        // A human loaded as buried is sent below the world through SetIsBuried instead of being
        // shown.
        if (buried)
        {
            SetIsBuried();
        }
    }

    /// <summary>
    /// Forces release of any position control, even a locking one, so no controller keeps pointing
    /// at a destroyed human. The helper sets and the day listener are then torn down.
    /// </summary>
    public void OnDestroy()
    {
        if (interactable != null)
        {
            interactable.GameObjectDestroyed();
        }

        SetIsPositionControlledBy(null, true);
        wishManager.OnDestroy();
        possessionSet.OnDestroy();
        equipmentSet.OnDestroy();
        GameObject.FindWithTag("WorldScripts").GetComponent<DayTimeController>().onDayChanged.RemoveListener(DayChanged);

    }

    void SetupAvatar(GameObject avatarTemplate)
    {
        // When the avatar already exists it is reused. A null template is only an error when a new
        // avatar has to be built.
        if (avatarObject != null)
        {
            // Avatar already instantiated (loading from serializable)
            return;
        }

        if (avatarTemplate == null)
        {
            throw new Exception("Avatar template is null");
        }

        avatarObject = UnityEngine.Object.Instantiate(avatarTemplate);
        avatarObject.transform.SetParent(monoBehaviour.transform);
        avatarObject.transform.localPosition = Vector3.zero;

        avatar = avatarObject.AddComponent<HumanAvatar>();
        // Animation events raised by the avatar are routed to AnimationEvent, which dispatches
        // them by name prefix.
        avatar.animationEventAction = AnimationEvent;

        avatarObject.AddComponent<AnimationParameterSetter>();
    }

    public void EnjoyParty()
	{
        // Party points and the EnjoyingParty thought are only granted while IsPartying holds.
        if (!IsPartying())
        {
            return;
        }

		partyPoints++;
		thoughtSet.AddThought(new TimedThought(Thought.Type.EnjoyingParty, this), this);
	}

    /// <summary>
    /// The equipment checks run before the combat abort. Both hands are checked, and an Equip task
    /// at priority 85 is queued for each storage found, unless the task is restricted for this
    /// human.
    /// </summary>
    public void SetControlMode(ControlMode controlMode)
    {
        this.controlMode = controlMode;

        var equipmentStorageRight = EquipmentInteractionController.CheckShouldEquipEquipment(this, true);
        var equipmentStorageLeft = EquipmentInteractionController.CheckShouldEquipEquipment(this, false);

        if (controlMode == ControlMode.Combat)
        {
            // Entering combat drops every queued idle, work, sleep and party task. Other tasks,
            // such as walking or fighting, stay queued.
            AbortInteractionsWhere(x => Interactable.IsIdle(x.interaction) || Interactable.IsWork(x.interaction) || Interactable.IsSleeping(x.interaction) || Interactable.IsParty(x.interaction));
        }

        if (equipmentStorageRight != null)
        {
            // When both hands need gear, the left-hand SetCurrentTask runs second. It re-inserts
            // the right-hand task behind itself, so the left equip runs first and the right equip
            // follows.
            var interactionInfo = new InteractionInfo(Interaction.Equip, equipmentStorageRight.parent.GetInteractable(), null, true, 85, true, true, false);
            if (!interactionInfo.IsRestricted(this))
            {
                SetCurrentTask(interactionInfo);
            }
        }
        if (equipmentStorageLeft != null)
        {
            var interactionInfo = new InteractionInfo(Interaction.Equip, equipmentStorageLeft.parent.GetInteractable(), null, true, 85, true, true, false);
            if (!interactionInfo.IsRestricted(this))
            {
                SetCurrentTask(interactionInfo);
            }
        }
    }

    /// <summary>
    /// The nav agent is teleported together with the transform so the two stay at the same point.
    /// Particles are moved at once rather than on the next update.
    /// </summary>
    public void SetPosition(Vector3 position)
    {
        monoBehaviour.transform.position = position;
        humanNavigation.Teleport(position);

        UpdateParticlePositions();
    }

    public void SetRotation(Quaternion rotation)
    {
        monoBehaviour.transform.rotation = rotation;

        UpdateParticlePositions();
    }

    public bool IsValid()
    {
        return monoBehaviour != null;
    }

    public Vector3 GetPosition()
    {
        return monoBehaviour.transform.position;
    }

    public bool IsFullyHealthy()
    {
        // Uses a 0.01 tolerance, so 99.995 of 100 health counts as full. The human must also have
        // no deadly effect and be conscious.
        return health >= maxHealth - 0.01f && !effectSet.HasDeadlyEffect() && conscious;
    }

    public void SetFaction(Faction faction)
	{
        this.faction = faction;
        onFactionChanged.Invoke();
	}

    /// <summary>
    /// The bedroom is the room of the furniture owned under the Bed category, or null when there is
    /// no bed.
    /// </summary>
    public Room GetBedroom()
    {
        if (GetOwnedStuff(OwnershipCategory.Bed) == null)
        {
            return null;
        }
        return GetOwnedStuff(OwnershipCategory.Bed).parent.room;
    }

    /// <summary>
    /// Counts as an own house when no furniture in any room connected to the bedroom has a
    /// different owner. Unowned furniture does not count against it, and without a bed the result
    /// is false.
    /// </summary>
    public bool HasOwnHouse()
	{
        var bedroom = GetBedroom();
        if (bedroom == null)
        {
            return false;
        }

        foreach (var room in bedroom.GetConnectedRooms())
        {
            foreach (var furniture in room.furnitures)
            {
                var ownershipModule = furniture.GetModule<OwnershipModule>();
                if (ownershipModule != null)
                {
                    var owner = ownershipModule.owner;
                    if (owner != null && owner != this)
                    {
                        return false;
                    }
                }
            }
        }

        return true;
	}

    /// <summary>
    /// Returns null without a bed, all connected rooms when HasOwnHouse holds, and otherwise only
    /// the bedroom itself.
    /// </summary>
    public IEnumerable<Room> GetOwnedRooms()
	{
        var bedroom = GetBedroom();
        if (bedroom == null)
        {
            return null;
        }
        if (HasOwnHouse())
		{
            return bedroom.GetConnectedRooms();
		}
		else
		{
            return new List<Room> { bedroom };
		}
	}

    /// <summary>
    /// Furniture that is no longer valid is forgotten here. Its entry is set to null, so every
    /// caller sees null instead of a dead module.
    /// </summary>
    public OwnershipModule GetOwnedStuff(OwnershipCategory category)
    {
        if (!ownedStuff.ContainsKey(category))
        {
            return null;
        }

        if (ownedStuff[category] != null && !ownedStuff[category].parent.IsValid())
        {
            ownedStuff[category] = null;
        }

        return ownedStuff[category];
    }

    void ClearOwnedStuff()
    {
        // The keys are copied first because SetOwned assigns through the dictionary indexer while
        // the loop runs.
        foreach (var key in ownedStuff.Keys.ToList())
        {
            SetOwned(key, null);
        }
    }

    /// <summary>
    /// The old module's marker and owner are cleared before it is replaced. The marker on the new
    /// module is only shown when this human is the active one. Changing the Bed category raises
    /// onBedroomChanged, passing null included.
    /// </summary>
    public void SetOwned(OwnershipCategory category, OwnershipModule stuff)
    {
        if (GetOwnedStuff(category) != null)
        {
            GetOwnedStuff(category).SetDisplayOwnedMarker(false, assetReferences);
            GetOwnedStuff(category).SetOwner(null, false);
        }
        ownedStuff[category] = stuff;
        if (GetOwnedStuff(category) != null && humanManager.GetActiveHuman() == this)
        {
            GetOwnedStuff(category).SetDisplayOwnedMarker(true, assetReferences);
        }

        if (category == OwnershipCategory.Bed)
        {
            onBedroomChanged.Invoke();
        }
    }

    public TransformStruct GetTransform()
    {
        return new TransformStruct(monoBehaviour.transform);
    }

    public Vector3 GetHeadPosition()
    {
        return ragdoll.GetHeadPosition();
    }

    public Quaternion GetRotation()
    {
        return monoBehaviour.transform.rotation;
    }

    public AudioSource GetAudioSource()
    {
        return monoBehaviour.GetComponent<AudioSource>();
    }

    public Ragdoll GetRagdoll()
    {
        return ragdoll;
    }

    public GameObject GetGameObject()
    {
        return monoBehaviour.gameObject;
    }

    public GameObject GetAvatar()
    {
        return avatarObject;
    }

    /// <summary>
    /// Marks the human as buried and refreshes the ragdoll and agent. The body is then moved to y =
    /// -50, out of sight under the world.
    /// </summary>
    public void SetIsBuried()
    {
        buried = true;
        UpdateRagdollEnabled();
        humanNavigation.UpdateAgentEnabled();

        SetPosition(new Vector3(0, -50, 0));
    }

    public bool InDefaultAnimationState()
    {
        return avatar != null && avatar.animationStateInfo != null && avatar.animationStateInfo.defaultState;
    }

    public void UpdateRagdollEnabled()
    {
        // A ragdoll is needed when the human is unconscious but neither buried nor in an AI-issued
        // sleep, or when the controlling position controller forces one, as a carrier does. The
        // nav agent is refreshed afterwards because it depends on this state.
        var controlForcesRagdoll = GetPositionController() != null && GetPositionController().DoesControlForceRagdoll();
        var shouldRagdollBeEnabled = (!conscious && !buried && !IsUnconsciousSleeping()) || controlForcesRagdoll;

        ragdoll.SetupRagdoll(avatarObject, shouldRagdollBeEnabled);
        ragdoll.SetRagdollEnabled(shouldRagdollBeEnabled, controlForcesRagdoll);
        humanNavigation.UpdateAgentEnabled();
    }

    /// <summary>
    /// The thought or effect of the previous ration is removed before those of the new one are
    /// added. Normal has none of either. Setting the same ration again removes and re-adds them.
    /// </summary>
    public void SetFoodRation(FoodRation foodRation)
    {
        switch (this.foodRation)
        {
            case FoodRation.Small:
                thoughtSet.RemoveThought(Thought.Type.SmallFoodRations);
                effectSet.RemoveEffect(Effect.Type.SmallFoodRationsSlowness, this);
                break;
            case FoodRation.Large:
                thoughtSet.RemoveThought(Thought.Type.LargeFoodRations);
                break;
        }

        this.foodRation = foodRation;

        switch (this.foodRation)
        {
            case FoodRation.Small:
                thoughtSet.AddThought(new Thought(Thought.Type.SmallFoodRations, this), this);
                effectSet.AddEffect(new DisplayEffect(Effect.Type.SmallFoodRationsSlowness), this);
                break;
            case FoodRation.Large:
                thoughtSet.AddThought(new Thought(Thought.Type.LargeFoodRations, this), this);
                break;
        }
    }

    /// <summary>
    /// Large rations need 2 food per meal, and Small and Normal need 1.
    /// </summary>
    public int GetNecessaryFoodAmount()
	{
        if (foodRation == FoodRation.Large)
        {
            return 2;
        }

        return 1;
	}

    /// <summary>
    /// Only allowed while the current interaction targets the partner's interactable. Otherwise it
    /// returns false and changes nothing. Starting to lead records Time.time in leadingTime.
    /// </summary>
    public bool SetIsLeadingPartnerInteraction(bool isLeading, HumanAI partner)
	{
        if (currentInteractions.Count() == 0 || GetCurrentInteractionInfo().interactable != partner.GetInteractable())
        {
            return false;
        }

        this.isLeadingPartnerInteraction = isLeading;
        if (isLeadingPartnerInteraction)
        {
            leadingTime = Time.time;
        }
        return true;
	}

    /// <summary>
    /// Gives 0 for hostile partners, oneself, a forbidden idle time, a player-issued current task,
    /// being locked up, being unable to walk, or combat mode. Any other case multiplies the
    /// interrupt, necessity and distance factors together.
    /// </summary>
    public float GetTalkativeScore(HumanAI potentialPartner)
	{
        if (potentialPartner.faction.GetFactionRelationship(faction) == FactionRelationship.Aggressive || this == potentialPartner || idleInteractionForbiddenTimer > 0)
		{
            return 0;
		}
        if (this.currentInteractions.Count > 0 && !this.GetCurrentInteractionInfo().issuedByAI)
        {
            return 0;
        }
        if (this.IsLockedUp())
		{
            return 0;
		}
        if (!this.CanWalk())
        {
            return 0;
        }
        if (controlMode == ControlMode.Combat)
		{
            return 0;
		}

        var shouldInterrupt = this.ShouldInterruptInteraction();

        // Each need below 0.2 scales the score linearly. For example, hunger 0.1 gives 0.1 × 5 =
        // 0.5, and energy 0.05 would multiply this by a further 0.25.
        var necessityScore = 1.0f;
        if (hunger < 0.2)
		{
            necessityScore *= hunger * 5;
		}
        if (energy < 0.2)
		{
            necessityScore *= energy * 5;
		}

        // Distance is capped at 60 and mapped into the range 0.5 to 1. At 30 units it gives (60 −
        // 30) / 60 = 0.5, then 0.5 + 0.25 = 0.75. So a relaxing human with hunger 0.1 at 30 units
        // scores 1 × 0.5 × 0.75 = 0.375.
        var distance = (this.GetPosition() - potentialPartner.GetPosition()).magnitude;
        distance = Mathf.Min(distance, 60.0f);
        var distanceScore = (60.0f - distance) / 60.0f;
        distanceScore = 0.5f + distanceScore / 2.0f;

        return shouldInterrupt * necessityScore * distanceScore;
    } 

    /// <summary>
    /// Returns 1 when free or relaxing, 0 for the listed tasks that must not be broken off, and 0.5
    /// for any other interaction.
    /// </summary>
    float ShouldInterruptInteraction()
    {
        switch (this.GetCurrentInteraction())
        {
            case Interaction.NoInteraction:
            case Interaction.Relax:
                return 1;
            case Interaction.Eat:
            case Interaction.GoHere:
            case Interaction.Sow:
            case Interaction.WaterPlant:
            case Interaction.Fight:
            case Interaction.Kill:
            case Interaction.Sleep:
            case Interaction.SleepOnGround:
            case Interaction.SleepUntilHealthy:
            case Interaction.Bury:
            case Interaction.AcceptMigrants:
            case Interaction.RejectMigrants:
            case Interaction.LeaveIsland:
            case Interaction.BandageWounds:
            case Interaction.Destroy:
            case Interaction.Equip:
            case Interaction.TakeTool:
            case Interaction.TakeClothes:
            case Interaction.LightBonfire:
            case Interaction.PutOutBonfire:
            case Interaction.GatherResource:
            case Interaction.TryFluTreatment:
            case Interaction.GiveFood:
            case Interaction.GiveHealingPotion:
            case Interaction.Talk:
            case Interaction.RemoveInfestedPlants:
                return 0;
            default:
                return 0.5f;
        }
    }

    /// <summary>
    /// The interactable is created on first request, so callers may use it before EarlyStart.
    /// </summary>
    public Interactable GetInteractable()
    {
        SetupInteractable();
        return interactable;
    }

    void SetupInteractable()
    {
        if (interactable == null)
        {
            interactable = new HumanInteractable(this);
        }
    }

    public string GetFullName()
    {
        return firstName + " " + lastName;
    }

    public void SetName(string firstName, string lastName)
    {
        this.firstName = firstName;
        this.lastName = lastName;
        onNameChanged.Invoke(this);
    }

    public void SetGender(Gender gender)
    {
        this.gender = gender;
    }

    public bool IsPartying()
    {
        // Partying needs a Party event among the current incidents, friendship with the colony
        // faction, consciousness, the ability to walk, and not being locked up.
        var isPartyingEvent = humanManager.gameObject.GetComponent<IncidentManager>().currentEvents.Any(x => x.GetEventType() == GameEventType.Party);
        return faction.GetFactionRelationship(humanManager.colonyFaction) == FactionRelationship.Friendly && conscious && CanWalk() && !IsLockedUp() && isPartyingEvent;
    }

    public bool IsLockedUp()
    {
        return IsPositionControlled() && positionController.LocksUpHuman();
    }

    /// <summary>
    /// Without forceEvenIfLocked, a locking controller keeps its hold and the call returns false.
    /// </summary>
    public bool SetIsPositionControlledBy(HumanPositionController positionController, bool forceEvenIfLocked)
    {
        if (!forceEvenIfLocked && IsLockedUp())
        {
            return false;
        }

		Log("Position controlled by " + (positionController == null ? "null" : positionController.ToString()));

        if (this.positionController != null)
        {
            this.positionController.GetInteractableHolder()?.GetInteractable();
        }

        // The old controller is released with updateHuman false, so it does not call back into
        // this method for this human.
        if (this.positionController != null)
        {
            this.positionController.ForceReleaseControl(this, false);
        }

        this.positionController = positionController;
        if (positionController != null)
        {
            positionController.SetPositionControlledHuman(this);
        }

        // A controller without an interactable holder cannot keep the human. In that case the call
        // recurses with null, which runs the release path below.
        if (positionController != null && positionController.GetInteractableHolder() == null)
        {
            return SetIsPositionControlledBy(null, forceEvenIfLocked);
        }

        // On release the ragdoll is reset if it was enabled and the nav agent is turned back on,
        // before the general refresh.
        if (positionController == null)
        {
            var controlForcesRagdoll = GetPositionController() != null && GetPositionController().DoesControlForceRagdoll();
            ragdoll.ResetRagdollIfEnabled(controlForcesRagdoll);
            humanNavigation.EnableAgent(true);
        }

        UpdateRagdollEnabled();
        humanNavigation.UpdateAgentEnabled();
        return true;

    }

    public bool IsPositionControlled()
    {
        // Checks itself on every read. A controller whose holder is gone is dropped with a forced
        // release before the answer is given.
        if (positionController != null && positionController.GetInteractableHolder() == null)
        {
            SetIsPositionControlledBy(null, true);
        }
        return positionController != null;
    }

    public HumanPositionController GetPositionController()
    {
        if (positionController != null && positionController.GetInteractableHolder() == null)
        {
            SetIsPositionControlledBy(null, true);
        }
        return positionController;
    }

    public void Log(string msg)
    {
        Logger.Log(GetID(), msg);
    }

    /// <summary>
    /// As a carrier this always returns false. When a carried human starts any new task,
    /// DecomposeCurrentInteraction therefore releases it.
    /// </summary>
    public bool IsInteractionPossibleDuringControl(Interaction interaction, HumanAI human)
    {
        return false;
    }

    public bool DoesControlForceRagdoll()
    {
        return alive && conscious && Interactable.IsCarrying(GetCurrentInteraction());
    }

    public bool ControlsRotation()
    {
        return false;
    }

    public void UpdatePositionController()
    {
    }

    public bool LocksUpHuman()
    {
        return false;
    }

    public void SetPositionControlledHuman(HumanAI human)
    {
        this.positionControlledHuman = human;
    }

    /// <summary>
    /// Drops the link to the carried human. Only when updateHuman is set is that human also told to
    /// release itself, which is why StopSpecificTask passes true.
    /// </summary>
    public void ForceReleaseControl(HumanAI human, bool updateHuman)
    {
        if (updateHuman && positionControlledHuman != null)
        {
            positionControlledHuman.SetIsPositionControlledBy(null, true);
        }
        this.positionControlledHuman = null;
    }

	public bool IsFighting()
	{
        // Only the head of the queue counts, and unconscious or dead humans never count as
        // fighting.
        return alive && conscious && currentInteractions.Count > 0 && Interactable.IsFighting(currentInteractions[0].interaction);
	}

    public void SetBaseModelVisibility(ClothingEquipmentDescription.ObjectHideMode objectHideMode)
	{
        appearance.SetBaseModelVisibility(objectHideMode, GetAvatar());
        appearance.SetBaseModelVisibility(objectHideMode, this.iconHumanAvatar);
    }

    public void CustomUpdate()
    {
        if (!earlyStartFinished)
        {
            return;
        }

        updateCount++;

        // One-time work on the second frame after EarlyStart. The icon particles are moved onto
        // the icon human's layer, appearance is checked against the current clothing, and the UI
        // is told to refresh.
        if (updateCount == 2)
        {
            // second frame
            if (iconStarParticles != null)
            {
                foreach (Transform child in iconStarParticles.transform)
                {
                    child.gameObject.layer = iconHuman.layer;
                }
                iconStarParticles.layer = iconHuman.layer;
            }

            this.appearance.Validate(this.GetAvatar(), this.equipmentSet.clothingEquipment != null);
            this.appearance.Validate(this.iconHumanAvatar, this.equipmentSet.clothingEquipment != null);
            onShouldUpdateUI.Invoke(this);
        }

        humanNavigation.CustomUpdate();

        // A controller whose holder has vanished is released here. Otherwise the controller gets
        // its per-frame update.
        if (positionController != null)
        {
            if (positionController.GetInteractableHolder() == null)
            {
                SetIsPositionControlledBy(null, true);
            }
            else
            {
                positionController.UpdatePositionController();
            }
        }

        if (alive)
        {
            // The base drain is 0.1 per minute, reduced to 66% while unconscious and scaled by
            // difficulty. On Normal a conscious human loses 0.09 per minute, so going from 1 to
            // the -0.11 starving threshold takes about 12 minutes.
            float hungerMultiplier = 0.1f / 60f * (conscious ? 1f : 0.66f);
            switch (GameState.Instance.worldSettings.difficulty)
            {
                case Difficulty.Easy:
                    hungerMultiplier *= 0.8f;
                    break;
                case Difficulty.Normal:
                    hungerMultiplier *= 0.9f;
                    break;
                case Difficulty.Hard:
                    hungerMultiplier *= 1f;
                    break;
            }
            hunger = Mathf.Max(-0.12f, hunger - Time.deltaTime * hungerMultiplier);
            // Starving is added on every frame spent at or below -0.11.
            if (hunger <= -0.11f)
            {
                effectSet.AddEffect(new HealthEffect(Effect.Type.Starving), this);
            }
            // Energy falls by 0.1 per minute unless the head task is a sleep interaction, so a
            // full human is empty after 10 minutes awake.
            if (currentInteractions.Count == 0 || !Interactable.IsSleeping(currentInteractions[0].interaction))
            {
                energy = Mathf.Max(0, energy - Time.deltaTime * 0.1f / 60f);
            }

            idleInteractionForbiddenTimer = Mathf.Max(idleInteractionForbiddenTimer - Time.deltaTime, 0);

            possessionSet.CustomUpdate();
            effectSet.Update(this);
            // Thoughts, wishes and expectations only advance for colony members. Effects and
            // possessions update for every faction.
            if (faction.GetFactionType() == FactionType.Colony)
            {
                thoughtSet.Update(this);
                wishManager.Update();
                expectations.Update(this);
            }

            // A legendary mood event restores 0.05 energy per second.
            if (thoughtSet.legendaryMoodEvent)
            {
                AddAttribute(HumanAttribute.Energy, 0.05f * Time.deltaTime);
            }

			// A human carrying a body while walking gets the carrying walk instead of the normal
			// one, and the two flags are never both true.
			var isWalking = humanNavigation.GetVelocity().magnitude > 0.2f || humanNavigation.IsWalkingOnOffMeshLink();
            var isCarryingBodyWalking = Interactable.IsCarrying(GetCurrentInteraction()) && positionControlledHuman != null;

			SetAnimationParameter("isWalking", !isCarryingBodyWalking && isWalking);
			SetAnimationParameter("isCarryingBody", isCarryingBodyWalking && isWalking);
		
            // Only avatars with a second animator layer have a face layer. A custom face in the
            // current animation state fades that layer out so it does not override the face.
            if (this.avatarObject.GetComponent<Animator>().layerCount > 1)
            {
                if (this.avatar.animationStateInfo != null && this.avatar.animationStateInfo.customFace)
                {
                    faceControlTargetValue = 0.0f;
                }
                else
                {
                    faceControlTargetValue = 1.0f;
                }

                if (Math.Abs(faceControlValue - faceControlTargetValue) > 0.001)
                {
                    faceControlValue += Mathf.Max(-0.7f * Time.deltaTime, Mathf.Min(0.7f * Time.deltaTime, faceControlTargetValue - faceControlValue));
                }

                this.avatarObject.GetComponent<Animator>().SetLayerWeight(1, faceControlValue);
            }

            // After each 10 to 29 second interval, a human with Flu coughs at a slightly random
            // volume and pitch.
            timeToSoundEffect -= Time.deltaTime;
            if (timeToSoundEffect < 0)
            {
                timeToSoundEffect = UnityEngine.Random.Range(10, 30);
                if (this.effectSet.HasEffect(Effect.Type.Flu))
                {
                    PlaySound("cough", UnityEngine.Random.Range(0.9f, 1.1f), UnityEngine.Random.Range(1.5f, 2.1f));
                }
            }
		
        }

        if (alive)
        {
            // Tasks still run during an AI-issued sleep while unconscious. Decisions, walk speed
            // and the block timer only advance when conscious.
            if (conscious || IsUnconsciousSleeping())
            {
                HandleTasks(Time.deltaTime);
            }
            
            if (conscious)
            {
                decisionMaker.MakeDecisions();
                unconsciousBlockTime -= Time.deltaTime;
                humanNavigation.SetWalkSpeed(GetWalkSpeed());

                avatarObject.GetComponent<AnimationParameterSetter>().SetAnimationParameter("walkSpeed", GetWalkSpeed());
                avatarObject.GetComponent<AnimationParameterSetter>().SetAnimationParameter("canWalk", CanWalk());
            }
            else
            {
                // An unconscious human whose ragdoll is off is re-checked each frame, unless it is
                // sleeping under AI control.
                if (!GetRagdoll().IsRagdollEnabled() && !IsUnconsciousSleeping())
                {
                    UpdateRagdollEnabled();
                }
            }

            HandleEmotions();
        }

        UpdateParticlePositions();
        UpdateFloatingName();

        // Stars show while knocked out, sleep particles while asleep, and stink particles on the
        // dead.
        starParticles.SetActive(alive && !conscious);
        if (iconStarParticles != null)
        {
            iconStarParticles.SetActive(alive && !conscious);
        }
        sleepParticles.SetActive(asleep);
        stinkParticles.SetActive(!alive);

        equipmentSet.Update(this);
        traitSet.Update(this);

        decisionMaker.CustomUpdate();

        // While ragdolled, the root follows the hips on the ground plane once they drift more than
        // 0.04 units (0.04² = 0.0016). The hips' world position is saved and restored because
        // moving the root also moves its children.
        if (ragdoll.IsRagdollEnabled())
        {
            var hipsTransform = ragdoll.GetMainRigidBodyTransform();
            if (Vector3.SqrMagnitude(new Vector3(hipsTransform.position.x, 0, hipsTransform.position.z) - GetPosition()) > 0.0016f)
            {
                Vector3 oldHipsPos = hipsTransform.position;
                Vector3 pos = oldHipsPos;
                pos.y = 0;
                SetPosition(pos);
                hipsTransform.position = oldHipsPos;
            }
        }

    }

    // Update the particles above a human
    public void UpdateParticlePositions()
    {
        if (!earlyStartFinished)
        {
            return;
        }

        // The progress bar sits 0.77 units above the head while conscious, and stars and sleep
        // particles 0.3 units above it. The selection marker keeps the head's x and z at a fixed
        // height of 2.4. The dead only get stink particles at the upper body.
        Vector3 bodyPosition = ragdoll.GetUpperBodyPosition();
        Vector3 headPosition = ragdoll.GetHeadPosition();

        if (alive)
        {
            if (conscious)
            {
                progressbar.GetComponent<MyGizmo>().SetWorldPos(headPosition + new Vector3(0f, 0.77f, 0f));
            }
            else
            {
                starParticles.transform.position = headPosition + new Vector3(0f, 0.3f, 0f);
            }
            sleepParticles.transform.position = headPosition + new Vector3(0f, 0.3f, 0f);

			if (selectionMarker != null && selectionMarker.activeInHierarchy)
			{
				Vector3 pos = headPosition;
				pos.y = 2.4f;
				selectionMarker.transform.position = pos;
				selectionMarker.transform.rotation = Quaternion.identity;
			}
        }
        else
        {
            stinkParticles.transform.position = bodyPosition;
        }
    }

    public void ShowThought(Sprite sprite1, Sprite sprite2)
    {
        // Passing two null sprites removes the bubble. Otherwise a bubble is fetched from
        // FloatingTextManager if none is held yet, and the call returns quietly when none is
        // available.
        if (sprite1 != null || sprite2 != null)
        {
            if (floatingThoughtBubble == null && monoBehaviour != null)
            {
                floatingThoughtBubble = FloatingTextManager.CreateThoughtBubble();
				if (floatingThoughtBubble == null)
				{
					// FloatingTextManager couldn't find a free thought bubble
					return;
				}
            }
            floatingThoughtBubble.Init(sprite1, sprite2, monoBehaviour.gameObject);
        }
        else
        {
            if (floatingThoughtBubble != null)
            {
                UnityEngine.Object.Destroy(floatingThoughtBubble.gameObject);
            }
        }
    }

    public void UpdateFloatingName()
    {
		// Only living colony members get a name label. It is placed at the root's screen position,
		// 10 pixels lower on the screen.
		var shouldHaveFloatingName = alive && faction.GetFactionType() == FactionType.Colony;
        if (floatingName == null && shouldHaveFloatingName)
        {
            floatingName = FloatingTextManager.CreateFloatingNameInstance();
        }
        else if (floatingName != null && !shouldHaveFloatingName)
        {
            UnityEngine.Object.Destroy(floatingName);
        }


        if (floatingName != null)
        {
            Vector3 OffsetFloatingName = new Vector3(0, -10f, 0);
            floatingName.transform.position = Camera.main.WorldToScreenPoint(GetPosition()) + OffsetFloatingName;
            floatingName.GetComponent<Text>().text = firstName;
        }
    }

    public void DayChanged()
    {
        // Walks the pay level down until a payment succeeds. For example, at level 3 the cost of
        // 10 coins is tried first; if AddResource reports failure, level 2 (5 coins) is tried, and
        // so on. The lowered level is kept, and level 0 pays nothing.
        while (paymentLevel > 0)
        {
            if (GameState.Instance.AddResource(Resource.Coins, -paymentLevelCoins[paymentLevel]))
            {
                break;
            }
            else
            {
                paymentLevel--;
            }
        }

        // Listeners receive the amount at the level finally reached, which is 0 when nothing could
        // be paid.
        onSalaryPaid.Invoke(paymentLevelCoins[paymentLevel]);
        lastPaydayLevel = paymentLevel;
    }

    public void Die()
    {
        if (!alive)
        {
            return;
        }

        // A trait may prevent death. In that case the human regains a quarter of maxHealth (25 of
        // 100) and consciousness, and stays alive.
        if (traitSet.TrySurvive())
        {
            AddAttribute(HumanAttribute.Health, maxHealth * 0.25f);
            GainConsciousness();

            return;
        }

        // The current task is finished immediately and consciousness is dropped with the block
        // time ignored, before alive is cleared. Owned furniture is released, and the manager,
        // notification and stats are informed.
        FinishCurrentTask(true);

        LoseConsciousness(false);
        alive = false;

        ClearOwnedStuff();

        if (humanManager != null)
        {
            humanManager.HandleDeath(this);
        }

        if (faction.GetFactionType() == FactionType.Colony)
        {
            NotificationPanel.ShowNotification(NotificationMessage.Death, this, true);
        }

        GameStatsCollector.LogGameEvent("died", new Dictionary<string, object> { { "ID", GetID() }, { "faction_type", faction.GetFactionType().ToString() } });
    }

    public void LoseConsciousness(bool considerBlockTime = true)
    {
        // Does nothing when already unconscious or, with considerBlockTime, while the block timer
        // runs.
        if (!conscious || (unconsciousBlockTime > 0 && considerBlockTime))
        {
            return;
        }
        // A block-aware knockout on a sleeping human only grants 200 seconds of immunity instead
        // of knocking them out.
        if (asleep && considerBlockTime)
        {
            unconsciousBlockTime = 200;
            return;
        }

        conscious = false;

        // Non-forced release: a locking controller keeps holding the unconscious human.
        SetIsPositionControlledBy(null, false);
        thoughtSet.StopLegendaryMood(this);
        thoughtSet.ForgetEverything();

        ragdoll.SetRagdollEnabled(true);
        avatarObject.GetComponent<Animator>().CrossFade("FaceUnconscious", 0);
        effectSet.AddEffect(new TimedEffect(Effect.Type.Unconscious), this);
        // Every queued task is aborted at once. The queue is emptied in reverse, so the head
        // finishes last.
        ClearInteractions(false, true);

		if (faction.GetFactionType() == FactionType.Colony)
		{
            NotificationPanel.ShowNotification(NotificationMessage.LostConsciousness, this, false);
		}

        GameStatsCollector.LogGameEvent("lost_consciousness", new Dictionary<string, object> { { "ID", GetID() }, { "faction_type", faction.GetFactionType().ToString() } });
    }

    public void GainConsciousness()
    {
        // Has no effect on the dead or the already conscious. Waking sets a 200 second block
        // against new block-aware knockouts.
        if (conscious || !alive)
        {
            return;
        }
        conscious = true;

        ragdoll.SetRagdollEnabled(false);
        decisionMaker.ResetThreats();
        avatarObject.GetComponent<Animator>().CrossFade("Default", 0);
        unconsciousBlockTime = 200;
        GameStatsCollector.LogGameEvent("gained_consciousness", new Dictionary<string, object> { { "ID", GetID() }, { "faction_type", faction.GetFactionType().ToString() } });

    }

    public bool AddAttribute(HumanAttribute attribute, float amount)
    {
        switch (attribute)
        {
            case HumanAttribute.Hunger:
                // Hunger added here is clamped to between -0.012 and 1. Energy is clamped to
                // between 0 and 1.
                hunger = Mathf.Min(1, Mathf.Max(-0.012f, hunger + amount));
                break;
            case HumanAttribute.Energy:
                energy = Mathf.Min(1, Mathf.Max(0, energy + amount));
                break;
            case HumanAttribute.Health:
                // Only damage to colony members is scaled by difficulty: halved on Easy and raised
                // by half on Hard. For example, -10 becomes -15 on Hard, while healing is never
                // scaled.
                if (amount < 0 && faction.GetFactionType() == FactionType.Colony)
                {
                    if (GameState.Instance.worldSettings.difficulty == Difficulty.Easy)
                    {
                        amount *= 0.5f;
                    }
                    else if (GameState.Instance.worldSettings.difficulty == Difficulty.Hard)
                    {
                        amount *= 1.5f;
                    }
                }
                health = Mathf.Min(maxHealth, Mathf.Max(0, health + amount));
                // Reaching essentially zero health calls Die. Damage that leaves 40% or less tries
                // a block-aware knockout, so 45 damage on 100 health (leaving 55) does not knock
                // the human out.
                if (health / maxHealth <= 0.0001f)
                {
                    Die();
                }
                if (amount < 0 && health / maxHealth <= 0.4f)
                {
                    LoseConsciousness(true);
                }
                break;
        }
        // Always returns true, whatever the attribute.
        return true;
    }

    public float GetAttribute(HumanAttribute attribute)
    {
        switch (attribute)
        {
            case HumanAttribute.Hunger:
                return hunger;
            case HumanAttribute.Energy:
                return energy;
            case HumanAttribute.Health:
                return health;
        }
        // Attributes without a case return -1.
        return -1;
    }

    public bool CanHurtArm()
    {
        // Only the listed physical tasks can injure, only when the current animation state allows
        // it, and only when the limb is not already broken. CanHurtLeg below follows the same
        // pattern.
        bool shouldBreak = new Interaction[] { Interaction.Construct, Interaction.Fight, Interaction.Kill, Interaction.LearnFighting, Interaction.Destroy, Interaction.Produce, Interaction.GatherResource, Interaction.ProcessResource }.Contains(GetCurrentInteraction());
        return (!effectSet.HasEffect(Effect.Type.ArmBroken)) && avatar.animationStateInfo != null && avatar.animationStateInfo.canBreakArm && shouldBreak;
    }

    public bool CanHurtLeg()
    {
        bool shouldBreak = new Interaction[] { Interaction.Construct, Interaction.Fight, Interaction.Kill, Interaction.LearnFighting, Interaction.Destroy, Interaction.Produce, Interaction.GatherResource, Interaction.ProcessResource }.Contains(GetCurrentInteraction());
        return (!effectSet.HasEffect(Effect.Type.LegBroken)) && avatar.animationStateInfo != null && avatar.animationStateInfo.canBreakLeg && shouldBreak;
    }

    public bool CanWalk()
    {
        return !effectSet.HasEffect(Effect.Type.LegBroken);
    }

    public bool IsHelpless()
	{
        return !conscious || !CanWalk() || IsLockedUp();
	}

    public float GetWalkSpeed()
    {
        // A broken leg stops walking entirely, and a hurt leg halves the speed. Both results are
        // scaled by traits.
        if (!CanWalk())
        {
            return 0.0f;
        }
        if (effectSet.HasEffect(Effect.Type.LegHurt))
        {
            return 0.5f * traitSet.GetWalkSpeedFactor();
        }
        return 1.0f * traitSet.GetWalkSpeedFactor();
    }

    float GetWorkTimeFactorForEquipmentEffect(EquipmentEffect equipmentEffect)
	{
        // A negative factor means no equipment provides the effect, and it is treated as 1.
        var f = equipmentSet.GetEffectFactor(equipmentEffect);
        if (f < 0)
        {
            return 1;
        }
        return f;
	}

	public float GetWorkTimeFactor()
    {
        // Slowdowns multiply. Small rations and a hurt arm together give 4. Mining stone with
        // equipment whose factor is 0.5 would then give 2, so a larger value means slower work.
        var factor = 1.0f;
        if (effectSet.HasEffect(Effect.Type.SmallFoodRationsSlowness))
        {
            factor *= 2.0f;
        }
        if (effectSet.HasEffect(Effect.Type.ArmHurt))
        {
            factor *= 2.0f;
        }

        var interaction = GetCurrentInteraction();
        switch (interaction)
        {
            case Interaction.Sow:
            case Interaction.WaterPlant:
                factor *= GetWorkTimeFactorForEquipmentEffect(EquipmentEffect.FasterSowingAndWatering);
                break;
            case Interaction.GatherResource:
                var furniture = GetCurrentInteractionInfo().interactable.GetPrimaryHolder<Furniture>();
                if (furniture != null)
                {
                    var resourceModule = furniture.GetModule<ResourceModule>();
                    if (resourceModule != null)
                    {
                        // Stone, iron ore and crystal use the mining factor, and wood uses the
                        // foresting factor. Other resources get no equipment factor.
                        if (resourceModule.GetResource() == Resource.Stone || resourceModule.GetResource() == Resource.IronOre || resourceModule.GetResource() == Resource.Crystal)
                        {
                            factor *= GetWorkTimeFactorForEquipmentEffect(EquipmentEffect.FasterMining);
                        }
                        else if (resourceModule.GetResource() == Resource.Wood)
                        {
                            factor *= GetWorkTimeFactorForEquipmentEffect(EquipmentEffect.FasterForesting);
                        }
                    }
                }
                break;
            case Interaction.Produce:
                var holder = GetCurrentInteractionInfo().interactable.GetPrimaryHolder<Furniture>();
                if (holder != null)
                {
                    var module = holder.GetModule<ChangeProfessionModule>();
                    if (module != null)
                    {
                        // Production furniture with a profession module uses the researching
                        // factor for scholars and the crafting factor for craftsmen.
                        if (module.MatchesProfession(ProfessionType.Scholar))
                        {
                            factor *= GetWorkTimeFactorForEquipmentEffect(EquipmentEffect.FasterResearching);
                        }
                        else if (module.MatchesProfession(ProfessionType.Craftsman))
                        {
                            factor *= GetWorkTimeFactorForEquipmentEffect(EquipmentEffect.FasterCrafting);
                        }
                    }
                }
                break;
        }

        return factor;
    }

    public bool IsControllable()
    {
        // Members of other factions become controllable only when the in-game debugger is enabled.
        // Any uncontrollable reason blocks control.
        return (faction.GetFactionType() == FactionType.Colony || IngameDebugger.IsDebuggingEnabled()) && alive && uncontrollableReasons.Count == 0;
    }

    public bool IsUnconsciousSleeping()
    {
        // An AI-issued sleep while unconscious. This state keeps the ragdoll off, lets tasks
        // continue, and keeps the player from aborting the head task.
        return Interactable.IsSleeping(GetCurrentInteraction()) && GetCurrentInteractionInfo().issuedByAI && !conscious;
    }

    public bool DoesAttackFriends()
	{
        return attacksFriendsReasons.Count > 0;
	}
	
	public bool CanWork()
    {
        return !effectSet.HasEffect(Effect.Type.ArmBroken);
    }

    public bool WillWorkAutomatically()
    {
        // Automatic work needs civilian mode, no wont-work reasons, working arms and legs,
        // freedom, and no party in progress.
        return controlMode == ControlMode.Civilian && this.wontWorkReasons.Count == 0 && CanWork() && CanWalk() && !IsLockedUp() && !IsPartying(); 
    }
	
	public bool IsLazy()
	{
        return lazyReasons.Count > 0;
	}

	
	public void SetIsSelected(bool selected)
	{
		selectionMarker.SetActive(selected);
	}

    public void SetIsActiveHuman(InteractionChainPanel interactionChainPanel)
    {
        // The panel shows this human's queue. Markers are shown on every owned item whose
        // furniture is still valid, and SetIsNotActiveHuman hides them again.
        SetIsSelected(true);
        this.interactionChainPanel = interactionChainPanel;
        interactionChainPanel.UpdateInteractionChain(currentInteractions, this);

        foreach (var ownedStuff in this.ownedStuff)
        {
            if (ownedStuff.Value != null && ownedStuff.Value.parent.IsValid())
            {
                ownedStuff.Value.SetDisplayOwnedMarker(true, assetReferences);
            }
        }
    }

    public void SetIsNotActiveHuman()
    {
        if (interactionChainPanel != null)
        {
            interactionChainPanel.UpdateInteractionChain(new List<InteractionInfo>(), null);
        }
        this.interactionChainPanel = null;

        foreach (var ownedStuff in this.ownedStuff)
        {
            if (ownedStuff.Value != null && ownedStuff.Value.parent.IsValid())
            {
                ownedStuff.Value.SetDisplayOwnedMarker(false, assetReferences);
            }
        }
    }

    public void AnimationEvent(string name)
    {
        // Every event resets pitch and randomises volume before dispatch. Names starting with
        // "equip", "unequip" or "sound" go to their helpers, and other names are matched exactly.
        GetAudioSource().pitch = 1f;
        GetAudioSource().volume = UnityEngine.Random.Range(0.8f, 1.2f);

        if (name.StartsWith("equip"))
        {
            EquipAnimationEvent(name);
            return;
        }
        if (name.StartsWith("unequip"))
        {
            UnequipAnimationEvent(name);
            return;
        }
        if (name.StartsWith("sound"))
        {
            SoundAnimationEvent(name);
            return;
        }
        switch (name)
        {
            // A kneeling hit sounds different depending on the task. A construction hit uses the
            // furniture's own construction sound, production at a "forge" sounds metallic, and
            // sowing plays a shovel sound.
            case "WorkOnKnees_Hit":
                if (currentInteractions.Count == 0)
                {
                    break;
                }
                var usedInteraction = currentInteractions[0].interaction;
                switch (usedInteraction)
                {
                    case Interaction.Construct:
                        string soundName = "hammer";
                        if (currentInteractions[0].interactable is FurnitureInteractable)
                        {
                            soundName = (currentInteractions[0].interactable as FurnitureInteractable).GetFurniture().GetDescription().GetConstructionSoundName();
                        }
                        PlaySound(soundName, 0.8f * UnityEngine.Random.Range(0.8f, 1.2f), UnityEngine.Random.Range(0.9f, 1.1f));
                        break;

                    case Interaction.Produce:
                        string soundName2 = "hammer";

                        if (currentInteractions[0].interactable is FurnitureInteractable && (currentInteractions[0].interactable as FurnitureInteractable).GetFurniture().furnitureName == "forge")
						{
                            soundName2 = "metallicHit";
						}

                        PlaySound(soundName2, 0.8f * UnityEngine.Random.Range(0.8f, 1.2f), UnityEngine.Random.Range(0.9f, 1.1f));
                        break;
                    case Interaction.Sow:
                        PlaySound("SFX_dirt_shovel", 0.8f * UnityEngine.Random.Range(0.5f, 0.7f), UnityEngine.Random.Range(0.9f, 1.1f));
                        break;
                }
                break;
            case "Mining_Hit":
                PlaySound("mine", UnityEngine.Random.Range(0.8f, 1.2f), UnityEngine.Random.Range(0.9f, 1.1f));
                break;
            case "ChoppingWood_Hit":
                PlaySound("chopWood", UnityEngine.Random.Range(0.8f, 1.2f), UnityEngine.Random.Range(0.9f, 1.1f));
                break;
            case "Kick_Hit":
                if (currentInteractions.Count == 0 || currentInteractions[0].interaction != Interaction.GatherResource || currentInteractions[0].restrictions == null)
                {
                    break;
                }
				// A kick during GatherResource picks its sound from the first resource of the
				// first resource restriction: chopping for wood, mining for stone, ore and
				// crystal, and silence for cotton.
				switch (currentInteractions[0].restrictions.Where(x => x is InteractionRestrictionResource).Select(x => (x as InteractionRestrictionResource).GetResources().First()).First())
                {
                    case Resource.Wood:
                        PlaySound("chopWood", UnityEngine.Random.Range(0.8f, 1.2f), UnityEngine.Random.Range(0.9f, 1.1f));
                        break;
                    case Resource.Stone:
                    case Resource.IronOre:
                    case Resource.Crystal:
                        PlaySound("mine", UnityEngine.Random.Range(0.8f, 1.2f), UnityEngine.Random.Range(0.9f, 1.1f));
                        break;
                    case Resource.Cotton:
                        break;
                }
                break;

            case "Attack_Hit":
			case "Attack_Hit_Sound":
                AttackHitAnimationEvent(name);
                break;

            case "BowShot":
                BowShotAnimationEvent(name);
                break;
        }
    }

    /// <summary>
    /// Event names have the form equip_&lt;side&gt;_&lt;equipment&gt;. With side "both" the
    /// temporary item goes into both hands.
    /// </summary>
    void EquipAnimationEvent(string name)
    {
        var side = name.Split('_')[1];
        var leftHand = side == "right";
        var both = side == "both";
        var equipment = name.Split('_')[2];

        if (both)
		{
            equipmentSet.EquipTemp(true, equipment, this);
            equipmentSet.EquipTemp(false, equipment, this);
		}
		else
		{
            equipmentSet.EquipTemp(leftHand, equipment, this);
        }
    }

    void UnequipAnimationEvent(string name)
    {
        var side = name.Split('_')[1];
        var leftHand = side == "right";

        equipmentSet.UnequipTemp(leftHand);
    }

    /// <summary>
    /// "sound_furniture_&lt;id&gt;" looks the id up in the current furniture's interaction sounds
    /// and stays silent if it is missing. Any other "sound_&lt;name&gt;" plays the second
    /// underscore-separated part, so "sound_cough" plays "cough".
    /// </summary>
    void SoundAnimationEvent(string name)
	{
        if (name.StartsWith("sound_furniture"))
        {
            var soundIdHash = name.Split('_')[2];

            if (currentInteractions.Count() > 0 && currentInteractions[0].interactable is FurnitureInteractable)
            {
                var furnitureDescription = (currentInteractions[0].interactable as FurnitureInteractable).GetFurniture().GetDescription();
                if (furnitureDescription.interactionSounds.ContainsKey(soundIdHash))
                {
                    var soundName = furnitureDescription.interactionSounds[soundIdHash].soundName;
                    PlaySound(soundName, UnityEngine.Random.Range(0.8f, 1.2f), UnityEngine.Random.Range(0.9f, 1.1f));
                    return;
                }
            }
        }
        else
        {
            var sName = name.Split('_')[1];
            PlaySound(sName, UnityEngine.Random.Range(0.8f, 1.2f), UnityEngine.Random.Range(0.9f, 1.1f));
        }
    }

    void AttackHitAnimationEvent(string name)
    {
        // The weapon's hit sound replaces "punch" when the held action equipment defines one.
        string soundName = "punch";
        if (equipmentSet.actionEquipment != null)
        {
            var hitSound = (equipmentSet.actionEquipment.GetDescription() as ActionEquipmentDescription).hitSound;
            if (hitSound != null)
            {
                soundName = hitSound;
            }
        }

        if (GetCurrentInteractionInfo() == null)
        {
            return;
        }
        var victimInteractable = GetCurrentInteractionInfo().interactable.GetPrimaryHolder<HumanInteractable>();

        PlaySound(soundName, UnityEngine.Random.Range(0.7f, 1.0f), UnityEngine.Random.Range(0.9f, 1.1f));

        // The "_Sound" variant only plays the hit sound and deals no damage.
        if (name == "Attack_Hit_Sound")
        {
            return;
        }

        avatarObject.GetComponent<Animator>().SetFloat("attackSpeed", UnityEngine.Random.Range(0.7f, 1.3f));
        if (currentInteractions.Count == 0)
        {
            return;
        }
        var usedInteraction = currentInteractions[0].interaction;
        if (usedInteraction == Interaction.Fight || usedInteraction == Interaction.Kill)
        {
            var victimHuman = (currentInteractions[0].interactable as HumanInteractable).GetHuman();
            // A victim held by a controller is protected by its holder. Destroyable furniture
            // takes a Destroy hit, and the victim gets a zero-damage attack that still notifies
            // them and may trigger the reaction sound.
            if (victimHuman.IsPositionControlled())
            {
                var pc = victimHuman.GetPositionController().GetInteractableHolder();
                if (pc is Furniture && (pc as Furniture).IsValid() && (pc as Furniture).GetModule<DestroyableModule>() != null)
                {
                    (pc as Furniture).GetModule<DestroyableModule>().Interact(Interaction.Destroy, this);
                }
                victimHuman.GetAttacked(this, 0);
            }
            else
            {
                // A free victim takes 2.17 plus the equipment's base damage. GetAttacked then
                // applies protection.
                float damage;
                damage = 2.17f;
                damage += equipmentSet.GetBaseDamage();
                victimHuman.GetAttacked(this, damage);
            }
        }
        else if (usedInteraction == Interaction.Destroy)
        {
            if (currentInteractions[0].interactable != null && currentInteractions[0].interactable.IsValid() && currentInteractions[0].interactable is WallInteractable)
            {
                currentInteractions[0].interactable.GetPrimaryHolder<Wall>().GetAttacked(GetPosition());
            }

        }
    }

    /// <summary>
    /// Does nothing when there is no current target. A human target is aimed at its upper body, and
    /// anything else at its world position.
    /// </summary>
    void BowShotAnimationEvent(string name)
    {
        if (currentInteractions.Count == 0)
        {
            return;
        }

        float damage = equipmentSet.GetBaseDamage();

        var target = currentInteractions[0].interactable;

        var arrowSourcePosition = ragdoll.GetRightArmTransform().position;
        var arrowDirection = (target is HumanInteractable ? (target as HumanInteractable).GetHuman().ragdoll.GetUpperBodyPosition() : target.GetWorldPosition()) - arrowSourcePosition;

        var inaccurateDeviation = new Vector3(UnityEngine.Random.Range(-1, 1), UnityEngine.Random.Range(-1, 1), UnityEngine.Random.Range(-1, 1)) * 0.4f;

        var arrow = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("misc/arrow"));
        arrow.transform.position = arrowSourcePosition + arrowDirection.normalized * 0.2f;
        var arrowProjectile = arrow.AddComponent<Projectile>();
        // The arrow starts 0.2 units along the aim from the right arm. Its speed is 20 along the
        // aim plus an upward lob of a quarter of the distance, so a target 10 units away gets 2.5
        // upward, plus a random offset scaled by 0.4.
        arrowProjectile.Init(20 * arrowDirection.normalized + new Vector3(0, arrowDirection.magnitude * 0.25f, 0) + inaccurateDeviation, damage, this);
    }

    public bool TrySetControllingGameEvent(GameEvent gameEvent)
	{
		// Only clears an existing event or fills an empty slot. Replacing one event with another,
		// or clearing an empty slot, returns false and leaves the slot as it was.
		if (gameEvent == null && controllingGameEvent != null)
		{
			controllingGameEvent = null;
        }
		else if (gameEvent != null && controllingGameEvent == null)
		{
			controllingGameEvent = gameEvent;
        }
		else
		{
			return false;
		}
		return true;
	}

    public void PlaySound(string soundName, float volume, float pitch, float delay = 0)
    {
        WorldAudioManager.PlaySoundSFX(GetAudioSource(), soundName, volume, pitch, delay);
    }

    private void HandleEmotions()
    {
        // Goblins never get facial emotions.
        if (humanType == HumanType.Goblin)
        {
            return;
        }
        EmontionalState emotionState = emotionalState;
        float mood = thoughtSet.GetMood(this);
		// Mood events take precedence over the mood value. Below -15 the face is sad, from -15 up
		// to 15 it is default, and 15 or more is happy; for example, -20 is sad and exactly 15 is
		// happy.
		if (thoughtSet.legendaryMoodEvent)
        {
            emotionState = EmontionalState.Happy;
        }
        else if (thoughtSet.terribleMoodEvent)
        {
            emotionState = EmontionalState.Sad;
        }
        else if (mood < -15)
        {
            emotionState = EmontionalState.Sad;
        }
        else if (mood < 15)
        {
            emotionState = EmontionalState.Default;
        }
        else
        {
            emotionState = EmontionalState.Happy;
        }

        // Later checks override earlier ones, so unconscious beats asleep, asleep beats angry, and
        // angry beats mood.
        if (currentInteractions.Count > 0)
        {
            if (currentInteractions[0].interaction == Interaction.Fight ||
                currentInteractions[0].interaction == Interaction.Kill ||
                currentInteractions[0].interaction == Interaction.Destroy)
            {
                emotionState = EmontionalState.Angry;
            }
        }

		if (this.avatarObject.GetComponent<Animator>().GetBool("isSleeping"))
		{
            emotionState = EmontionalState.Asleep;
        }

        if (!conscious)
        {
            emotionState = EmontionalState.Unconscious;
        }

        SetEmotionalState(emotionState);
    }

    private void SetEmotionalState(EmontionalState emotionalState)
    {
        if (humanType == HumanType.Goblin)
        {
            return;
        }

        this.emotionalState = emotionalState;

        // Exactly one face flag is set, or none for the default face. The icon avatar mirrors the
        // world avatar when it has an animator.
        this.avatarObject.GetComponent<Animator>().SetBool("isHappy", emotionalState == EmontionalState.Happy);
        this.avatarObject.GetComponent<Animator>().SetBool("isSad", emotionalState == EmontionalState.Sad);
        this.avatarObject.GetComponent<Animator>().SetBool("isAngry", emotionalState == EmontionalState.Angry);
        this.avatarObject.GetComponent<Animator>().SetBool("isUnconscious", emotionalState == EmontionalState.Unconscious);
        this.avatarObject.GetComponent<Animator>().SetBool("isSleepingFace", emotionalState == EmontionalState.Asleep);

        if (this.iconHumanAvatar != null && this.iconHumanAvatar.GetComponent<Animator>() != null)
        {
            this.iconHumanAvatar.GetComponent<Animator>().SetBool("isHappy", emotionalState == EmontionalState.Happy);
            this.iconHumanAvatar.GetComponent<Animator>().SetBool("isSad", emotionalState == EmontionalState.Sad);
            this.iconHumanAvatar.GetComponent<Animator>().SetBool("isAngry", emotionalState == EmontionalState.Angry);
            this.iconHumanAvatar.GetComponent<Animator>().SetBool("isUnconscious", emotionalState == EmontionalState.Unconscious);
            this.iconHumanAvatar.GetComponent<Animator>().SetBool("isSleepingFace", emotionalState == EmontionalState.Asleep);
        }
    }

    public void SetAnimationParameter(string parameterName, bool value)
    {
        avatarObject.GetComponent<AnimationParameterSetter>().SetAnimationParameter(parameterName, value);
        // Boolean parameters also go to the equipment, so held items animate in step. Float
        // parameters below only go to the avatar.
        equipmentSet.SetAnimationParameter(parameterName, value);
    }

    public void SetAnimationParameter(string parameterName, float value)
    {
        avatarObject.GetComponent<AnimationParameterSetter>().SetAnimationParameter(parameterName, value);
    }

    public void StartInteractAnimation(string animationName)
    {
        if (avatarObject.GetComponent<Animator>() == null)
		{
            return;
		}
        avatarObject.GetComponent<Animator>().CrossFade(animationName, 20, 0);
    }

    public void GetAttacked(HumanAI source, float damage)
    {
        // The decision maker hears about every attack, including zero-damage ones. The reaction
        // sound plays on about half of them.
        decisionMaker.GotAttacked(source);
        if (UnityEngine.Random.Range(0, 2) == 0)
        {
            PlaySound("DIA_punch_reaction", UnityEngine.Random.Range(0.7f, 1.3f), UnityEngine.Random.Range(0.9f, 1.1f), 0.1f);
        }

        bool wereConscious = conscious;

        // Damage is multiplied by 6 / (1 + protection). An unarmed 2.17 hit on an unprotected
        // human becomes 13.02, and protection 2 would bring it down to 4.34. A tower holding the
        // human applies its multiplier on top.
        damage *= 6f / (1 + equipmentSet.GetBaseProtection());
        if (IsPositionControlled() && positionController is PositionControlModule && (positionController as PositionControlModule).parent.GetModule<TowerModule>() != null)
        {
            damage *= (positionController as PositionControlModule).parent.GetModule<TowerModule>().protectionMultiplier;
        }
        AddAttribute(HumanAttribute.Health, -damage);
        // The chance of bleeding equals the damage in percent. Random.Range(0, 100) yields 0 to
        // 99, so 13.02 damage bleeds on 14 of 100 rolls.
        if (UnityEngine.Random.Range(0, 100) < damage)
        {
            effectSet.AddEffect(new HealthEffect(Effect.Type.Bleeding), this);
        }

        // effects
        if (!conscious)
        {
            if (wereConscious)
            {
                if (source != null)
                {
                    Vector3 direction = (GetPosition() - source.GetPosition()).normalized;
                    direction.y = 0.2f;
                    direction *= 100;
                    if (ragdoll != null)
                    {
                        ragdoll.AddForceToUpperBody(direction);
                    }

                    thoughtSet.AddThought(new TimedThought(Thought.Type.FightLost, this), this);
                }
                // Only a colony member who was just knocked out can be injured, with a 20% chance.
                // A break has a 30% chance, or 10% when fewer than four colony members can walk
                // and work; otherwise the limb is only hurt.
                if (faction is ColonyFaction)
                {
                    float changeEffect = 0.2f;
                    if (UnityEngine.Random.Range(0f, 1f) < changeEffect)
                    {
                        float changeCritical = 0.3f;
                        if (faction.GetLivingHumans().Where(x => x.CanWalk() && x.WillWorkAutomatically()).Count() < 4)
                        {
                            changeCritical = 0.10f;
                        }
                        bool leg = UnityEngine.Random.Range(0f, 1f) < 0.5f;

                        // A random limb is chosen first. If it already has that injury, the other
                        // limb gets a fresh roll, and at most one injury is added.
                        for (int tries = 0; tries < 2; ++tries, leg = !leg)
                        {
                            if (UnityEngine.Random.Range(0f, 1f) < changeCritical)
                            {
                                if (leg && !effectSet.HasEffect(Effect.Type.LegBroken))
                                {
                                    effectSet.AddEffect(new TimedEffect(Effect.Type.LegBroken), this);
                                    break;
                                }
                                else if (!leg && !effectSet.HasEffect(Effect.Type.ArmBroken))
                                {
                                    effectSet.AddEffect(new TimedEffect(Effect.Type.ArmBroken), this);
                                    break;
                                }
                            }
                            else
                            {
                                if (leg && !effectSet.HasEffect(Effect.Type.LegHurt))
                                {
                                    effectSet.AddEffect(new TimedEffect(Effect.Type.LegHurt), this);
                                    break;
                                }
                                else if (!leg && !effectSet.HasEffect(Effect.Type.ArmHurt))
                                {
                                    effectSet.AddEffect(new TimedEffect(Effect.Type.ArmHurt), this);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        // Attacks on colony members alert the time manager and show a notification. Attacks by the
        // colony on visitors are reported to the visitor faction.
        if (faction.GetFactionType() == FactionType.Colony)
        {
            GameObject.FindWithTag("WorldScripts").GetComponent<TimeManager>().ColonyAttacked();
            NotificationPanel.ShowNotification(NotificationMessage.Fight, this, false);
        }
        else if (faction is VisitorFaction)
        {
            if (source.faction.GetFactionType() == FactionType.Colony)
            {
                (faction as VisitorFaction).AttackedByColony();
            }
        }    
    }

    /// <summary>
    /// Appends to the end of the queue. The new task only starts immediately when the queue was
    /// empty before.
    /// </summary>
    public void AddTaskInteraction(InteractionInfo interactionInfo)
    {
        this.currentInteractions.Add(interactionInfo);
        Log("Add Task: " + interactionInfo.interaction.ToString());
        if (interactionChainPanel != null)
        {
            interactionChainPanel.UpdateInteractionChain(this.currentInteractions, this);
        }
        if (this.currentInteractions.Count == 1)
        {
            DecomposeCurrentInteraction();
        }
    }

    /// <summary>
    /// Pushes a task in front of the queue. With [A, B]: A is saved and finished, B is dropped if
    /// issued by AI, then the queue becomes [new, A]. The old head is therefore resumed after the
    /// new one, while an AI-issued follower is lost.
    /// </summary>
    public void SetCurrentTask(InteractionInfo interactionInfo, bool forceImmediately = false)
    {
        if (interactionInfo.interactable == null)
        {
            return;
        }

        Log("Set current Task: " + interactionInfo.interaction.ToString() + ", Prio: " + interactionInfo.priority + ", AI: "+ interactionInfo.issuedByAI + ", Finish: " + interactionInfo.shouldBeFinished);
        var afterNextTask = this.currentInteractions.Count() == 0 ? null : this.currentInteractions[0];
        FinishCurrentTask(forceImmediately);
        if (currentInteractions.Count > 0 && currentInteractions[0].issuedByAI)
        {
            currentInteractions.RemoveAt(0);
        }
        this.currentInteractions.Insert(0, interactionInfo);
        if (afterNextTask != null)
        {
            this.currentInteractions.Insert(1, afterNextTask);
        }

        // The new head starts at once. A non-forced finish still leaves the waiting flag set, so
        // HandleTasks then waits for the default animation state.
        DecomposeCurrentInteraction();
    }

    public float GetWorkingOnCurrentTaskTime()
	{
        return Time.time - lastNewTaskDecomposeTime;
	}

    public InteractionInfo GetCurrentInteractionInfo()
    {
        if (currentInteractions.Count > 0)
        {
            return currentInteractions[0];
        }
        return null;
    }

    public List<InteractionInfo> GetCurrentInteractionInfos()
    {
        return currentInteractions;
    }

    public Interaction GetCurrentInteraction()
    {
        if (currentInteractions.Count > 0)
        {
            return currentInteractions[0].interaction;
        }

        return Interaction.NoInteraction;
    }

	/// <summary>
	/// Resets every boolean animation flag the tasks use, so no pose from the previous task carries
	/// over.
	/// </summary>
	void ClearAnimationState()
	{
        SetAnimationParameter("isWorking", false);
		SetAnimationParameter("isCuttingWood", false);
		SetAnimationParameter("isMining", false);
		SetAnimationParameter("isEating", false);
		SetAnimationParameter("isAttacking", false);
        SetAnimationParameter("isAttackingWeapon", false);
        SetAnimationParameter("isAttackingBow", false);
		SetAnimationParameter("isSleeping", false);
		SetAnimationParameter("isRelaxing", false);
		SetAnimationParameter("isWorkingBookStand", false);
		SetAnimationParameter("isWorkingPotionLab", false);
		SetAnimationParameter("isKicking", false);
		SetAnimationParameter("isTalking", false);
		SetAnimationParameter("isListening", false);
		SetAnimationParameter("isPlanting", false);
		SetAnimationParameter("isHarvesting", false);
		SetAnimationParameter("isWatering", false);
		SetAnimationParameter("isWateringCanRefilling", false);
		SetAnimationParameter("isCookingCampfire", false);
		SetAnimationParameter("isCrafting", false);
		SetAnimationParameter("isSitting", false);
		SetAnimationParameter("isSittingArmchair", false);
		SetAnimationParameter("isSmithing", false);
		SetAnimationParameter("isEatingSoup", false);
		SetAnimationParameter("isEatingSoupChair", false);
		SetAnimationParameter("isEatingSoupTable", false);
		SetAnimationParameter("isRefillingBeer", false);
		SetAnimationParameter("isDrinkingBeer", false);
		SetAnimationParameter("isDancing", false);
		SetAnimationParameter("isInteractingCampfire", false);
		SetAnimationParameter("isDrinkingBeerTable", false);
		SetAnimationParameter("isMedicalTreating", false);
		SetAnimationParameter("isDrumming", false);
		SetAnimationParameter("isHugging", false);
		SetAnimationParameter("isCheering", false);
		SetAnimationParameter("cantDoThat", false);

	}

    /// <summary>
    /// Refreshes the chain panel even when the queue is empty. After that it is a no-op on an empty
    /// queue.
    /// </summary>
    void DecomposeCurrentInteraction()
    {
        if (interactionChainPanel != null)
        {
            interactionChainPanel.UpdateInteractionChain(currentInteractions, this);
        }

        if (currentInteractions.Count == 0)
        {
            return;
        }

        var interactable = currentInteractions[0].interactable;
        var usedInteraction = currentInteractions[0].interaction;
        var issuedByAI = currentInteractions[0].issuedByAI;
        var priority = currentInteractions[0].priority;

        // A controller that does not allow the new interaction loses the human with a non-forced
        // release. Locking holders keep them.
        if (positionController != null && !positionController.IsInteractionPossibleDuringControl(usedInteraction, this))
        {
            SetIsPositionControlledBy(null, false);
        }
        // Continuations and subtasks keep the chain's start time.
        if (!currentInteractions[0].isContinuationOrSubtask)
        {
            lastNewTaskDecomposeTime = Time.time;
        }
        // The decision maker is told before the micro-interaction replaces the previous one.
        decisionMaker.StartedInteraction(usedInteraction, interactable, issuedByAI);
        currentMicroInteraction = new YieldMicroInteraction(currentInteractions[0], this);

        UpdateRagdollEnabled();
        humanNavigation.UpdateAgentEnabled();
    }

    void ValidateInteractions()
    {
        // Index 0 is skipped because HandleTasks fails the head itself. After a removal the index
        // steps back so the shifted entry is not skipped.
        for (int index=1;index < currentInteractions.Count;index++)
        {
            if (currentInteractions[index].interactable == null || !currentInteractions[index].interactable.IsValid())
            {
                AbortInteractionAt(index, false);
                index--;
            }
        }
    }

    void HandleTasks(float deltaTime)
    {
        ValidateInteractions();

        // While a finished task's animation plays out, nothing else runs.
        if (isFinishingTaskAndWaitingForAnimationToFinish)
        {
            if (InDefaultAnimationState())
            {
                CurrentTaskFinishingDone();
            }
			return;
		}

        // A head task whose steps ran out is finished normally, with animation wait.
        if (currentMicroInteraction == null)
        {
            if (currentInteractions.Count > 0)
            {
                Log("no more microInteractions");
                FinishCurrentTask();
            }
            return;
        }

        // A missing or invalid target, or a lock held by someone else, fails the current step. The
        // micro-interaction then decides how the task ends.
        if (currentInteractions[0].interactable == null ||
            !currentInteractions[0].interactable.IsValid() ||
            IsMissingLock(currentInteractions[0].interactable))
        {
            if (currentInteractions[0].interactable == null)
            {
                Log("Interaction failed because interactable is null");
            }
            else if (!currentInteractions[0].interactable.IsValid())
            {
                Log("Interaction failed because the interactable is not valid");
                currentInteractions[0].interactable.GameObjectDestroyed();
            }
            else if (IsMissingLock(currentInteractions[0].interactable))
            {
                Log("Interaction failed because someone else has the interaction lock");
            }

            if (currentMicroInteraction != null)
            {
                currentMicroInteraction.Fail();
                return;
            }
            else
            {
                throw new Exception("There should only be YieldMicroInteractions");
            }
        }

        // If Handle itself replaced the micro-interaction, for example by calling SetCurrentTask,
        // that replacement is kept and the returned successor is dropped.
        var lastInteraction = currentMicroInteraction;
        var interactionResult = currentMicroInteraction.Handle(this, deltaTime);
        if (lastInteraction == currentMicroInteraction)
        {
            currentMicroInteraction = interactionResult;

            if (currentMicroInteraction == null)
            {
                Log("Interaction " + currentInteractions[0].interaction +  " returned null");
            }
        }
    }

    bool IsMissingLock(Interactable interactable)
    {
        // A lock ID of 0 means free, and a lock taken by this human does not block it. Destroy
        // tasks ignore locks altogether.
        return interactable.interactionLockID != 0 && interactable.interactionLockID != GetID() && currentInteractions[0].interaction != Interaction.Destroy;
    }

    void StopCurrentTask()
    {
        // With a running micro-interaction, its Stop does the cleanup and StopSpecificTask is not
        // called here.
        if (currentMicroInteraction != null)
        {
            currentMicroInteraction.Stop();
            currentMicroInteraction = null;
            return;
        }

        if (GetCurrentInteractionInfo() != null)
        {
            StopSpecificTask(GetCurrentInteractionInfo().interactable);
        }
        else
        {
            StopSpecificTask(null);
        }
    }

    //try to ensure, that we aren't stuck by stopping specific interaction task
    public void StopSpecificTask(Interactable interactable)
	{
        ClearAnimationState();
        ClearControlledEffects();

        ShowThought(null, null);

        // Any human this one carries is released, and the carried human's own link is cleared too.
        ForceReleaseControl(null, true);

        if (!IsPositionControlled())
        {
            humanNavigation.StopAgent(false);
            humanNavigation.EnableAgent(true);
        }

        progressbar.gameObject.SetActive(false);

        // Only a lock taken by this human is released.
        if (interactable != null && interactable.interactionLockID == GetID())
        {
            interactable.SetInteractionLockID(0);
        }

        isLeadingPartnerInteraction = false;
        asleep = false;
    }

    void FinishCurrentTask(bool forceNow = false)
    {
        Log("Finishing current task: " + (currentInteractions.Count > 0 ? currentInteractions[0].interaction.ToString() : "null"));
        StopCurrentTask();

        // remove current task and add next one if one left
        if (currentInteractions.Count > 0)
        {
            // When the player directly sent the human somewhere and nothing else is queued,
            // decisions pause for 8 seconds after arrival.
            if (currentInteractions[0].interaction == Interaction.GoHere && !currentInteractions[0].issuedByAI && currentInteractions.Count == 1)
            {
                // no decisions for 8s since player set it target directly
                decisionMaker.NoDecisionsForSeconds(8);
            }
            currentInteractions.RemoveAt(0);
        }

        humanNavigation.UpdateAgentEnabled();

        if (interactionChainPanel != null)
        {
            interactionChainPanel.UpdateInteractionChain(currentInteractions, this);
        }

        // forceNow skips the wait for the finishing animation and starts the next task
        // immediately.
        if (forceNow)
        {
            CurrentTaskFinishingDone();
        }
        else
        {
            // if he can make a new decision, wait for the finishing animation to finish
            isFinishingTaskAndWaitingForAnimationToFinish = true;
        }
    }

    void CurrentTaskFinishingDone()
    {
        // Temporary items in both hands are put away before the next task starts.
        isFinishingTaskAndWaitingForAnimationToFinish = false;
        equipmentSet.UnequipTemp(true);
        equipmentSet.UnequipTemp(false);

        if (currentInteractions.Count > 0)
        {
            DecomposeCurrentInteraction();
        }
    }

    public void StartControllingEffect(EffectsModule effectsModule)
    {
        controlledEffects = effectsModule;
        controlledEffects.SetTempActive(true, this);
    }

    public void ClearControlledEffects()
    {
        if (controlledEffects == null)
        {
            return;
        }
        controlledEffects.SetTempActive(false, this);
        controlledEffects = null;
    }

    public HumanAI SearchForTalkPartner()
    {
        // Candidates are members of the same faction who offer Talk to this human, ranked by their
        // own score toward this human. Only the top one is checked, because a lower score cannot
        // pass where it fails.
        var nearbyFriends = faction.GetHumans().Where(x => x.GetInteractable().GetInteractions(this, true).Any(y => y.interaction == Interaction.Talk)).OrderByDescending(x => x.GetTalkativeScore(this));
        if (nearbyFriends.Count() == 0)
        {
            return null;
        }

        HumanAI talkingPartner = nearbyFriends.First();
        // The top candidate needs a score of at least 0.2 and Talk among its possible
        // interactions, or null is returned.
        if (talkingPartner.GetTalkativeScore(this) < 0.2f || !talkingPartner.GetInteractable().GetPossibleInteractions(this, true).Contains(Interaction.Talk))
        {
            // if the most talkative human will not talk, none of them will
            return null;
        }

        return talkingPartner;
    }

    public Interactable SearchForInteractableWithInteraction(Interaction interaction, float distance, List<InteractionRestriction> restrictions = null, bool probablyReachablesOnly = false, bool objectInteraction = false, Vector3 positionOverride = default(Vector3))
    {
        foreach (var interactableWithDist in SearchForInteractablesWithInteraction(interaction, distance, restrictions, probablyReachablesOnly, objectInteraction, positionOverride))
        {
            return interactableWithDist;
        }
        return null;
    }

    public IEnumerable<Interactable> SearchForInteractablesWithInteraction(Interaction interaction, float distance, List<InteractionRestriction> restrictions = null, bool probablyReachablesOnly = false, bool objectInteraction = false, Vector3 positionOverride = default(Vector3))
    {
        // Lazy iterator that yields matches in the order given by the bookkeeper. A
        // positionOverride of exactly (0,0,0) cannot be used, since it falls back to this human's
        // position.
        var position = positionOverride == default(Vector3) ? GetPosition() : positionOverride;

        foreach (var nearbyInteractables in InteractableBookkeeper.Instance.GetNearbyInteractables(interaction, restrictions, position, distance, faction))
        {
            foreach (var interactableWithDist in nearbyInteractables)
            {
                // The reachability filter only applies when probablyReachablesOnly is set. Then
                // come the possibility check and the restrictions.
                if (!probablyReachablesOnly || humanNavigation.IsInteractableProbablyReachable(interactableWithDist.interactable.GetGameRepresentationID()))
                {
                    if (interactableWithDist.interactable.IsPossibleInteraction(interaction, this, true, objectInteraction))
                    {
                        if (restrictions != null && restrictions.Any(x => x.IsRestrictedFast(interactableWithDist.interactable, interaction, this, true)))
                        {
                            continue;
                        }

                        yield return interactableWithDist.interactable;
                    }
                }
            }
        }
    }

    public WorldTarget SearchForTaskWithInteractionOnFloor(Interaction interaction, float distance, float distanceToOtherHumans = -1, Vector3 positionOverride = default(Vector3))
    {
        // -1 disables the crowding check. Otherwise, for example, 3 gives 9, and any other human
        // within 3 units of a candidate point skips that point.
        float distSquared = distanceToOtherHumans * distanceToOtherHumans;

        var position = positionOverride == default(Vector3) ? GetPosition() : positionOverride;

        foreach (Vector3 tryPosition in Helper.GetNearbyPositionsOnFloor(position, distance))
        {
            var newWorldTarget = new WorldTarget(tryPosition);
            if (newWorldTarget.GetPossibleInteractions(this, true).Contains(interaction))
            {
                // there shouldn't be other humans nearby
                if (distanceToOtherHumans >= 0 && !humanManager.GetHumans().All(x => x == this || (x.GetPosition() - tryPosition).sqrMagnitude > distSquared))
                {
                    continue;
                }

                return newWorldTarget;
            }
        }

        return null;
    }

    public Interactable SearchForTaskWithModule<T>(Interaction interaction, float distance, bool objectInteraction = false) where T : Module
    {
        List<Furniture> furnitures = new List<Furniture>();
        // Scans colliders within the distance. The current target is excluded, and the nearest
        // matching furniture is returned. Several colliders on one piece of furniture only add
        // duplicates.
        foreach (Collider collider in Physics.OverlapSphere(GetPosition(), distance))
        {
            FurnitureMonoBehaviour furnitureMonoBehaviour = collider.gameObject.GetComponent<FurnitureMonoBehaviour>();
            if (furnitureMonoBehaviour != null)
            {
                if (currentInteractions.Count == 0 || furnitureMonoBehaviour.furniture.GetInteractable() != currentInteractions[0].interactable)
                {
                    Furniture furniture = furnitureMonoBehaviour.furniture;
                    if (furniture.GetModule<T>() != null && furniture.GetInteractable().GetPossibleInteractions(this, true, objectInteraction).Contains(interaction))
                    {
                        furnitures.Add(furniture);
                    }
                }
            }
        }

        if (furnitures.Count > 0)
        {
            return furnitures.OrderBy(f => UnityEngine.Vector3.Distance(f.GetPosition(), this.GetPosition())).ElementAt(0).GetInteractable();
        }

        return null;
    }

    // could lead to an "endless" loop if a task should be finished but it is not possible to finish it => use this AFTER starting a different task
    public void ClearInteractions(bool playerAborted, bool forceNow = false)
    {
        // Aborts from the back, so queued tasks are removed first and the head is finished last.
        // FinishCurrentTask then has nothing left to start.
        for (int i = currentInteractions.Count - 1; i >= 0; i--)
        {
            AbortInteractionAt(i, playerAborted, forceNow);
        }
    }

    public void AbortInteractionsWhere(Func<InteractionInfo, bool> predicate)
    {
        // After each removal the index steps back so the shifted entry is still tested. The head
        // is finished rather than removed directly.
        for (int interactionIndex = 0; interactionIndex < currentInteractions.Count(); interactionIndex++)
        {
            if (predicate(currentInteractions[interactionIndex]))
            {
                AbortInteractionAt(interactionIndex, false);
                interactionIndex--;
            }
        }
    }

    public bool AbortInteractionAt(int index, bool playerAborted, bool forceNow = false)
    {
        // The player cannot abort the head task while the human sleeps unconscious under AI
        // control. The call returns false.
        if (index == 0 && playerAborted && IsUnconsciousSleeping())
        {
            return false;
        }

        if (index < currentInteractions.Count())
        {
            string interactableName = currentInteractions[index].interactable == null ? "null" : currentInteractions[index].interactable.ToString();
            Log("interaction aborted: " + interactableName + ", playerAborted: " + playerAborted + ", forceNow " + forceNow);
        }

        // A player abort informs the decision maker. Aborting an idle task also forbids idling and
        // chatting for 90 seconds.
        if (playerAborted)
        {
            decisionMaker.PlayerAbortedInteraction(currentInteractions[index].interaction);
            if (Interactable.IsIdle(currentInteractions[index].interaction))
            {
                idleInteractionForbiddenTimer = 90;
            }
        }

        // Only the head goes through FinishCurrentTask. Queued entries are simply removed, and the
        // panel is refreshed.
        if (index == 0)
        {
            FinishCurrentTask(forceNow);
        }
        else
        {
            currentInteractions.RemoveAt(index);
            if (interactionChainPanel != null)
            {
                interactionChainPanel.UpdateInteractionChain(currentInteractions, this);
            }
        }

        return true;
    }

    public void UpdateProgressbar(float progress)
    {
        // Non-colony humans never show a progress bar.
        if (faction.GetFactionType() != FactionType.Colony)
		{
            return;
		}

        progressbar.SetActive(true);
        progressbar.GetComponent<IngameProgressbar>().SetProgress(progress);
    }

    public void SetAudioMixerGroup(UnityEngine.Audio.AudioMixerGroup audioMixerGroup)
    {
        GetAudioSource().outputAudioMixerGroup = audioMixerGroup;
    }

    public bool RequestOwnership(WorldTarget target)
	{
        throw new Exception("No one should request WorldTarget ownership from a HumanAI.");
	}

    void UpdateMealHistory()
    {
        // Meals older than 1200 units of total game time are dropped.
        this.mealHistory.RemoveAll(x => TimeManager.totalGameTime - x.time > 1200);
    }

    public void AteMeal(Resource food, HumanAI human)
    {
        human.Log("Ate " + food);
        this.UpdateMealHistory();

        // Raw food is recorded under the FoodRawEdible group, and other foods under their
        // aggregated resource.
        var aggregatedResource = GameState.GetAggregatedResource(food);
        if (aggregatedResource == Resource.FoodRaw)
        {
            aggregatedResource = Resource.FoodRawEdible;
        }
        this.mealHistory.Add(new MealInfo(aggregatedResource, TimeManager.totalGameTime));
    }

    public void AddToImportantPossessions(FurniturePossession furniturePossession)
	{
        possessionSet.AddToImportantPossessions(furniturePossession);
        onShouldUpdateUI.Invoke(this);
    }

    public void SetPaymentLevel(int level)
    {
        this.paymentLevel = level;
        onShouldUpdateUI.Invoke(this);
    }

    public long GetID()
    {
        return ID;
    }

    public InteractableHolder GetInteractableHolder()
	{
        return this;
	}

	/// <summary>
	/// Save data for one human. The queue is stored as serializable interaction records and
	/// resolved again by InitReferencesFromSerializable.
	/// </summary>
	[Serializable]
    public class Serializable
    {
        public long ID;
        public string firstName;
        public string lastName;
        public Gender gender;
        public HumanType humanType;
        public long factionID;
        public Profession profession;
        public float health;
        public float hunger;
        public float energy;
        public bool alive;
        public bool conscious;
        public bool buried;
        public FoodRation foodRation;
        public List<MealInfo> mealHistory;
        public int paymentLevel;
        public int lastPaydayLevel;
        public int partyPoints;
        public float remainingUnconsciousTime;
        public float unconsciousBlockTime;
        public Vector3Serializable position;
        public QuaternionSerializable rotation;
        public EffectSet effectSet;
        public ThoughtSet.Serializable thoughtSet;
        public Appearance appearance;
        public TraitSet.Serializable traitSet;
        public PossessionSet possessionSet;
        public ControlMode controlMode;
        public WishManager.Serializable wishManager;

        public List<InteractionInfo.Serializable> interactionInfos;
        public Ragdoll.Serializable ragdoll;

        public Serializable(HumanAI human)
        {
            ID = human.ID;
            firstName = human.firstName;
            lastName = human.lastName;
            gender = human.gender;
            humanType = human.humanType;
            // A human without a faction is saved with faction ID 0.
            factionID = human.faction == null ? 0 : human.faction.GetID();
            profession = human.profession;
            health = human.health;
            hunger = human.hunger;
            energy = human.energy;
            alive = human.alive;
            conscious = human.conscious;
            buried = human.buried;
            foodRation = human.foodRation;
            mealHistory = human.mealHistory;
            paymentLevel = human.paymentLevel;
            lastPaydayLevel = human.lastPaydayLevel;
            partyPoints = human.partyPoints;
            unconsciousBlockTime = human.unconsciousBlockTime;
            position = new Vector3Serializable(human.GetPosition());
            rotation = new QuaternionSerializable(human.GetRotation());
            effectSet = human.effectSet;
            thoughtSet = new ThoughtSet.Serializable(human.thoughtSet);
            appearance = human.appearance;
            traitSet = new TraitSet.Serializable(human.traitSet);
            possessionSet = human.possessionSet;
            controlMode = human.controlMode;
            wishManager = new WishManager.Serializable(human.wishManager);

            // Taking a snapshot first validates the live queue. Queued entries with invalid
            // targets are removed from the human itself, not only left out of the save.
            human.ValidateInteractions();
            interactionInfos = human.currentInteractions.Select(x => new InteractionInfo.Serializable(x)).ToList();
            ragdoll = human.ragdoll.GetSerializable();
        }
    }

    /// <summary>
    /// Restores scalar state and helper sets from a snapshot. Position and rotation go through
    /// SetPosition and SetRotation so the agent and particles follow.
    /// </summary>
    public void InitFromSerializable(Serializable serial)
    {
        ID = serial.ID;
        firstName = serial.firstName;
        lastName = serial.lastName;
        gender = serial.gender;
        profession = serial.profession;
        health = serial.health;
        hunger = serial.hunger;
        energy = serial.energy;
        alive = serial.alive;
        conscious = serial.conscious;
        buried = serial.buried;
        foodRation = serial.foodRation;
        // A missing meal history becomes an empty list.
        mealHistory = serial.mealHistory == null ? new List<MealInfo>() : serial.mealHistory;
        paymentLevel = serial.paymentLevel;
        lastPaydayLevel = serial.lastPaydayLevel;
        partyPoints = serial.partyPoints;
        unconsciousBlockTime = serial.unconsciousBlockTime;
        SetPosition(serial.position.toVector3());
        SetRotation(serial.rotation.toQuaternion());
        effectSet = serial.effectSet;
        thoughtSet = new ThoughtSet(serial.thoughtSet, this);
        appearance = serial.appearance;
        traitSet = serial.traitSet.GetTraitSet();
        possessionSet = serial.possessionSet;
        controlMode = serial.controlMode;
        wishManager.InitFromSerializable(serial.wishManager);

        // The ragdoll is set up for the restored consciousness before its saved pose is applied.
        UpdateRagdollEnabled();
        ragdoll.InitFromSerializable(serial.ragdoll);
    }

    /// <summary>
    /// The second loading phase runs once every object exists in the ID-keyed reference table.
    /// Saved tasks are rebuilt from that table, and if any fails the queue is left empty.
    /// </summary>
    public void InitReferencesFromSerializable(Serializable serial, Dictionary<long, Referenceable> references)
    {
        try
        {
            this.currentInteractions = serial.interactionInfos.Select(x => new InteractionInfo(x, references)).ToList();
        }
        catch (Exception e)
        {
            this.currentInteractions = new List<InteractionInfo>();

            // In the editor the failure is rethrown. In a build the human simply starts with no
            // tasks.
            if (Application.isEditor)
            {
                throw e;
            }
        }

        wishManager.InitReferencesFromSerializable(serial.wishManager, references);
        thoughtSet.InitReferencesFromSerializable(serial.thoughtSet, references);

        // Restarts the restored head task, now that its references are resolved.
        DecomposeCurrentInteraction();
    }
}
