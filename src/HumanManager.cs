/*
 * Spawns, tracks, selects and removes every human and goblin in the world, and keeps the factions
 * they belong to. SpawnHuman builds each character from a configuration, and colonists also get a
 * private icon scene and camera. Update takes turns rendering those icon cameras, ticks each
 * HumanAI, and only then destroys anyone who died during that tick. Selection is either one active
 * human or a group, never both, because each change clears the old selection first. Factions and
 * colony statistics are saved through the nested Serializable, and loading needs
 * InitFromSerializable before InitReferencesFromSerializable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.PostProcessing;
using Random = UnityEngine.Random;

/// <summary>
/// GenerateSpawnPosition reads the spawn point from the WorldCreator on the same GameObject.
/// </summary>
[RequireComponent(typeof(WorldCreator))]
public class HumanManager : MonoBehaviour
{
    /// <summary>
    /// Holds every spawned character, colonists and goblins alike; colonists holds only the living
    /// members of colonyFaction and is a subset of this list.
    /// </summary>
    private List<HumanStuff> humans = new List<HumanStuff>();
    private List<HumanStuff> colonists = new List<HumanStuff>();

    /// <summary>
    /// Keyed by faction ID; CreateFaction is the only place that adds entries, and Dictionary.Add
    /// throws on a duplicate ID.
    /// </summary>
    private Dictionary<long, Faction> factions = new Dictionary<long, Faction>();

    /// <summary>
    /// Counts colonist spawns so each icon scene sits 5 units further along x than the previous one
    /// and icon models never share a camera view.
    /// </summary>
    private int lastHumanOffset = 0;

    public TeamPanel teamPanel;
    public InteractionChainPanel interactionChainPanel;
    public ClickHandler clickHandler;
    public CharacterPanel characterPanel;
    public HumanGroupPanel humanGroupPanel;
    public CanvasHandler canvas;
    public CameraMovement cameraMovement;

    public GameObject humanPrefab;
    public GameObject goblinPrefab;
    public GameObject humanAvatar;
    public GameObject goblinAvatar;

    public RuntimeAnimatorController humanAnimatorController;
    public PostProcessingProfile postProcProfile;
    public AssetReferences assetReferences;

    /// <summary>
    /// At most one of activeHuman and activeHumanGroup is set at a time, since
    /// DeselectCurrentSelection clears both before either is assigned.
    /// </summary>
    private HumanStuff activeHuman = null;
    private List<HumanAI> activeHumanGroup;
    public int maxColonists { get; private set; }
    public int totalEnemiesKilled { get; private set; }
    /// <summary>
    /// Round-robin position into humans for icon rendering; Update wraps it with a modulo, so it
    /// stays valid when the list shrinks.
    /// </summary>
    private int cameraToDrawIndex = 0;
    private bool shouldDrawSelectedCam = false;
    private Camera lastDrawnCamera = null;

    private List<float> happinessSamples = new List<float>();

    public Faction colonyFaction;
    private int humanUpdateIndex = 0;
    private float lastHappinessSample;
    private bool isUpdatingHumans = false;
    /// <summary>
    /// Destroy requests that arrive while HumanAI.CustomUpdate runs are queued here and carried out
    /// after the update loop.
    /// </summary>
    private List<HumanAI> humansToDestroy = new List<HumanAI>();

    void Start()
    {
        // A loaded game skips this block, but the call after it still needs at least one colonist,
        // or colonists[0] throws.
        if (GameState.Instance.creatingNewWorld)
        {
            maxColonists = 0;
            totalEnemiesKilled = 0;
            this.colonyFaction = CreateFaction<ColonyFaction>();

            if (CrewConfigManager.configurations != null)
            {
                foreach (var c in CrewConfigManager.configurations)
                {
                    SpawnHuman(c, GenerateSpawnPosition(), colonyFaction);
                }
            }
            else
            {
                // Without a crew configuration the colony starts with two default colonists.
                SpawnHuman(new HumanConfiguration(HumanType.Colonist), GenerateSpawnPosition(), colonyFaction);
                SpawnHuman(new HumanConfiguration(HumanType.Colonist), GenerateSpawnPosition(), colonyFaction);
            }
        }

        SwitchActiveHuman(colonists[0].humanAI);
    }

    /// <summary>
    /// Reads numbered localization keys starting at 1 and stops at the first missing number, so
    /// with keys _1 to _3 present and _4 absent it picks among three names; a gap hides every later
    /// entry.
    /// </summary>
    public static string GetRandomHumanNamePart(bool surname, Gender gender)
    {
        List<string> parts = new List<string>();
        for(int i = 1; i < 1000; i++)
        {
            string key;
            if (surname)
            {
                key = "wilhelmSurname_" + i;
            }
            else
            {
                key = "wilhelm" + (gender == Gender.Male ? "Male" : "Female") + "Name_" + i;
            }
            if (Localization.HasText(key))
            {
                parts.Add(Localization.GetText(key, gender));
            } else
            {
                break;
            }
        }
        // With no numbered keys at all, the single generic name is returned, so callers always get
        // a string.
        if (parts.Count == 0)
        {
            Debug.LogWarning("Localization: Couldn't find any names for wilhelm!");
            parts.Add(Localization.GetText("Wilhelm"));
        }
        int randomIndex = UnityEngine.Random.Range(0, parts.Count);
        return parts[randomIndex];
    }

    // Update is called once per frame
    void Update()
    {
        // Leaving the people modes clears any selection, so stale highlights don't stay visible.
        if(GameState.Instance.gameMode != GameMode.People && GameState.Instance.gameMode != GameMode.PeopleGroup)
        {
            DeselectCurrentSelection();
        }

        if (activeHuman == null && GameState.Instance.gameMode == GameMode.People)
        {
            GameState.Instance.gameMode = GameMode.None;
        }

        if ((activeHumanGroup == null || activeHumanGroup.Count == 0) && GameState.Instance.gameMode == GameMode.PeopleGroup)
        {
            GameState.Instance.gameMode = GameMode.None;
        }

        // Only one icon camera is enabled per frame; in People mode frames alternate between the
        // active human and the next in the rotation, so with humans A, B, C the order is active,
        // A, active, B, active, C.
        if (humans.Count > 0)
        {
            if(lastDrawnCamera != null)
            {
                lastDrawnCamera.enabled = false;
            }
            cameraToDrawIndex %= humans.Count;

            HumanStuff selected = null;

            if (shouldDrawSelectedCam && GameState.Instance.gameMode == GameMode.People)
            {
                selected = activeHuman;
            } else
            {
                selected = humans[cameraToDrawIndex];
                cameraToDrawIndex++;
            }

            shouldDrawSelectedCam = !shouldDrawSelectedCam;

            // Goblins and colonists spawned dead have no camera, so on those frames nothing is
            // rendered.
            if (selected.cam != null && selected.humanAI.alive)
            {
                selected.cam.enabled = true;
                lastDrawnCamera = selected.cam;
            }
            humanUpdateIndex = (humanUpdateIndex + 1) % humans.Count;
            // The flag makes DestroyHuman defer removals, so that the humans list is not changed
            // while ForEach walks through it.
            isUpdatingHumans = true;
            humans.ForEach(delegate (HumanStuff x)
            {
                x.humanAI.CustomUpdate();
            });

            isUpdatingHumans = false;
            foreach(HumanAI humanToDestroy in humansToDestroy)
            {
                DestroyHuman(humanToDestroy);
            }
            humansToDestroy.Clear();
        }

        // The float cast makes an empty colony give NaN instead of a division error, and NaN > 0.5
        // is false. Example: 3 of 5 colonists at hunger 0.01 or below gives 0.6, so the warning
        // shows when the colony owns no food container.
        if ((float)colonists.Where(x => x.humanAI.hunger <= 0.01).Count() / colonists.Count() > 0.5f &&
            !FurnitureFactory.GetFurnitures().Any(x => x.GetModule<FoodContainerModule>() != null && x.faction == colonyFaction))
        {
            NotificationPanel.ShowNotification(NotificationMessage.HungryNoFoodContainer);
        }

        // Unscaled time keeps sampling every 10 real seconds even when game time is slowed or
        // paused; the timestamp moves only when a sample is actually taken.
        if (Time.unscaledTime - lastHappinessSample > 10)
        {
            if (colonists.Count > 0)
            {
                lastHappinessSample = Time.unscaledTime;
                happinessSamples.Add((float)colonists.Average(x => x.humanAI.thoughtSet.GetMood(x.humanAI)));
            }
        }
    }

    public HumanAI GetActiveHuman()
    {
        if (activeHuman == null)
        {
            return null;
        }
        return activeHuman.humanAI;
    }

    /// <summary>
    /// An empty group is reported as null, just like no group.
    /// </summary>
    public List<HumanAI> GetActiveHumanGroup()
    {
        if (activeHumanGroup == null || activeHumanGroup.Count == 0)
        {
            return null;
        }
        return activeHumanGroup;
    }

    /// <summary>
    /// shouldStartHuman false lets a loader restore saved state before EarlyStart runs, and alive
    /// false skips creating the icon scene and keeps the human out of colonists.
    /// </summary>
    public HumanAI SpawnHuman(HumanConfiguration config, Vector3 position, Faction faction, bool alive = true, bool shouldStartHuman = true)
    {
        if (config == null || faction == null)
        {
            throw new Exception("Can't spawn human because of null reference " + config + ", " + faction);
        }
        GameObject humanObject = null;
        GameObject avatar = null;
        switch (config.humanType){
            case HumanType.Colonist:
                // Each character gets a random yaw between 0 and 360 degrees; only colonists get
                // the Colonist tag.
                humanObject = Instantiate(humanPrefab, position, Quaternion.Euler(0, Random.Range(0, 360), 0));
                humanObject.tag = "Colonist";
                avatar = humanAvatar;
            break;
            case HumanType.Goblin:
                humanObject = Instantiate(goblinPrefab, position, Quaternion.Euler(0, Random.Range(0,360), 0));
                avatar = goblinAvatar;
            break;
        }
        humanObject.name = config.humanType.ToString();
        var humanBehaviour = humanObject.GetComponent<HumanMonoBehaviour>();
        var human = new HumanAI(humanBehaviour, avatar);

        human.canvas = canvas;
		human.SetName(config.firstName, config.lastName);
        human.SetGender(config.gender);
        human.personalInfo = config.personalInfo;
        human.humanType = config.humanType;
        human.SetFaction(faction);
        if(faction != null) {
            faction.AddHuman(human);
        }
        human.humanManager = this;
		human.GetAvatar().GetComponent<Animator>().runtimeAnimatorController = humanAnimatorController;
		// Fresh characters start fairly fed and rested: hunger between 0.7 and 1.0, energy between
		// 0.6 and 0.8.
		human.hunger = Random.Range(0.7f, 1.0f);
		human.energy = Random.Range(0.6f, 0.8f);
		humanObject.GetComponent<NavMeshAgent>().autoTraverseOffMeshLink = false;
		// The integer Random.Range excludes its upper bound, so priorities fall in 10 to 89.
		humanObject.GetComponent<NavMeshAgent>().avoidancePriority = Random.Range(10, 90);
        if(config.humanType == HumanType.Goblin)
        {
            humanObject.GetComponent<NavMeshAgent>().areaMask = 268435439;
            human.appearance = new GoblinAppearance();
        } else if(config.humanType == HumanType.Colonist)
        {
            humanObject.GetComponent<NavMeshAgent>().areaMask = 268435447;
            human.appearance = new WilhelmAppearance();
        }
        // The configuration's appearance replaces whichever appearance the type branch above
        // assigned.
        human.appearance = config.appearance;
        human.traitSet = config.traitSet;
        human.profession = config.profession;
        HumanStuff humanStuff = null;
        switch (config.humanType)
        {
            case HumanType.Colonist:
                RenderTexture icon = null;
                Camera cam = null;
                GameObject iconHuman = null;
                if (alive)
                {
                    // The icon scene is a separate character model on IconLayer, filmed by a
                    // camera whose culling mask sees only that layer and writes into a 512x512
                    // texture that the team panel shows.
                    int iconLayerIndex = LayerMask.NameToLayer("IconLayer");
                    icon = new RenderTexture(512, 512, 0)
                    {
                        antiAliasing = 1,
                        anisoLevel = 8,
                        useMipMap = true,
                        autoGenerateMips = true
                    };

                    human.iconTexture = icon;
                    var camO = new GameObject("iconCamera");
                    cam = camO.AddComponent<Camera>();
                    // Camera and model share the same x offset; the third colonist gets a camera
                    // at x 109.944 and a model at x 110.
                    camO.transform.position = new Vector3(99.944f + lastHumanOffset * 5, 1.5f, -1.54f);
                    camO.transform.rotation = Quaternion.AngleAxis(6f, Vector3.right);
                    camO.GetComponent<Camera>().targetTexture = icon;
                    camO.GetComponent<Camera>().cullingMask = LayerMask.GetMask("IconLayer");
                    camO.GetComponent<Camera>().clearFlags = CameraClearFlags.SolidColor;
                    camO.GetComponent<Camera>().nearClipPlane = 0.2f;
                    // Near and far planes of 0.2 and 2 frame only the model close in front of the
                    // camera.
                    camO.GetComponent<Camera>().farClipPlane = 2f;
                    camO.GetComponent<Camera>().fieldOfView = 40f;
                    camO.GetComponent<Camera>().renderingPath = RenderingPath.Forward;
                    camO.GetComponent<Camera>().useOcclusionCulling = false;
                    camO.AddComponent<PostProcessingBehaviour>().profile = postProcProfile;
                    camO.layer = iconLayerIndex;
                    iconHuman = new GameObject();

                    var wilhelmObj = Instantiate((GameObject)Resources.Load("Characters/Wilhelm/Wilhelm"), iconHuman.transform);
                    wilhelmObj.AddComponent<DefaultAnimationEventReceiver>();
                    iconHuman.transform.position = new Vector3(100 + lastHumanOffset * 5, 0f, 0.0413f);
                    iconHuman.transform.rotation = Quaternion.AngleAxis(174f, Vector3.up);
                    iconHuman.layer = iconLayerIndex;
                    wilhelmObj.layer = iconLayerIndex;
                    // Only the direct children are moved onto the icon layer.
                    for (int j = 0; j < wilhelmObj.transform.childCount; j++)
                    {
                        wilhelmObj.transform.GetChild(j).gameObject.layer = iconLayerIndex;
                    }
                    wilhelmObj.GetComponent<Animator>().runtimeAnimatorController = humanAnimatorController;
                    wilhelmObj.GetComponent<Animator>().enabled = true;

                    human.iconHuman = iconHuman;
                    human.iconHumanAvatar = wilhelmObj;
                }

                humanStuff = new HumanStuff(human, icon, cam, iconHuman);
                // Only living members of colonyFaction join the team panel and colonists; others
                // are tracked only through humans.
                if (alive && faction == colonyFaction)
                {
                    teamPanel.AddHuman(human, icon);
                    colonists.Add(humanStuff);
                }
                // The offset grows for every colonist-type spawn, dead ones included, even though
                // those create no icon scene.
                lastHumanOffset++;
            break;

            case HumanType.Goblin:
                humanStuff = new HumanStuff(human, null, null, null);
                break;

        }
        humans.Add(humanStuff);
        // Records the colonist high-water mark right after the list grows.
        UpdateStats();
        if (shouldStartHuman) {
            human.EarlyStart(assetReferences);
        }
        return human;
    }

    public void UpdateStats()
    {
        // Never decreases, so deaths don't lower the recorded peak.
        maxColonists = Mathf.Max(maxColonists, colonists.Count);
    }

    private Vector3 GenerateSpawnPosition()
    {
        // Scatters spawns up to 3 units on x and z around the world spawn point, with height
        // unchanged.
        Vector3 pos = GetComponent<WorldCreator>().spawnPoint;
        pos.x += UnityEngine.Random.Range(-3f, 3f);
        pos.z += UnityEngine.Random.Range(-3f, 3f);
        return pos;
    }

    public HumanAI SpawnHuman(HumanAI.Serializable serial)
    {
        // A factionID of 0 stands for no faction; any other ID must already be present from
        // InitFromSerializable.
        if (serial.factionID != 0 && !factions.ContainsKey(serial.factionID))
        {
            // Backwards compatibility
            if (Application.version.StartsWith("Alpha 7"))
            {
                var faction = this.CreateFaction<TraderFaction>();
                serial.factionID = faction.GetID();
            }
            else
            {
                throw new Exception("Faction with ID " + serial.factionID + " doesn't exist in save");
            }
        }
        Faction f = serial.factionID == 0 ? null : factions[serial.factionID];
        HumanConfiguration config = new HumanConfiguration(serial);
        // Start is delayed so InitFromSerializable can apply saved state before EarlyStart.
        var human = SpawnHuman(config, serial.position.toVector3(), f, serial.alive, false);
        human.InitFromSerializable(serial);
        human.EarlyStart(assetReferences);
        return human;
    }

    public IEnumerable<HumanAI> GetHumans()
    {
        return humans.Select(x => x.humanAI);
    }

    public int GetColonistCount()
    {
        return colonists.Count();
    }

    /// <summary>
    /// Needs the human still to be in humans, which is why DestroyHuman calls this before removing
    /// the entry.
    /// </summary>
    public void HandleDeath(HumanAI human)
    {
        UpdateStats();
        var humanStuff = humans.Find(o => o.humanAI == human);
        if (humanStuff == null)
        {
            print("Error: Human with name " + human.GetFullName() + " not found");
            return;
        }
        // Frees the icon camera, render texture and icon model built for colonists in SpawnHuman.
        if (humanStuff.cam != null)
        {
            Destroy(humanStuff.cam.gameObject);
        }
        if (humanStuff.renderTexture != null)
        {
            Destroy(humanStuff.renderTexture);
        }
        if (humanStuff.iconHuman != null)
        {
            Destroy(humanStuff.iconHuman);
        }
        teamPanel.RemoveHuman(human);
        bool wasColonist = colonists.Remove(humanStuff);

        // If the active human dies, control moves to the first remaining colonist; with none left
        // the game ends.
        if (activeHuman != null && human == activeHuman.humanAI)
        {
            if (colonists.Count > 0)
            {
                SmallMessagePanel.ShowMessage(Localization.GetText("colonistDied"), 4);
                SwitchActiveHuman(colonists[0].humanAI);
            } else
            {
                SwitchActiveHuman(null);
                GameState.Instance.gameMode = GameMode.GameOver;
                GameStatsCollector.LogGameEvent("game_over");
            }
        } else
        {
            if(activeHumanGroup != null)
            {
                if(activeHumanGroup.Contains(human))
                {
                    // Pruning the group goes through SetActiveHumanGroup, so one survivor becomes
                    // a single selection and zero survivors clears it.
                    SetActiveHumanGroup(activeHumanGroup.Where(x => x.alive).ToList());
                }
            }
            // Game over happens only when the dead human was a colonist and was the last one.
            if (wasColonist && colonists.Count == 0)
            {
                GameState.Instance.gameMode = GameMode.GameOver;
                GameStatsCollector.LogGameEvent("game_over");
            }
        }

        foreach(HumanStuff colonist in humans)
        {
            // Only colony deaths matter, and only colony members whose traits are shocked by death
            // get the timed thought.
            if(human.faction == colonyFaction && colonist.humanAI.faction == colonyFaction && colonist.humanAI.traitSet.IsShockedByDeath())
            {
                colonist.humanAI.thoughtSet.AddThought(new TimedThought(Thought.Type.ColonistDied, human), colonist.humanAI);
            }
        }

        // Every death of a goblin-faction human counts as a kill, whatever caused it.
        if(human.faction.GetFactionType() == FactionType.Goblins)
        {
            totalEnemiesKilled++;
        }
    }

    public void DestroyHuman(HumanAI human)
    {
        // Called during the update loop, the request is queued and repeated after the loop.
        if (isUpdatingHumans)
        {
            humansToDestroy.Add(human);
            return;
        }
        // Order matters: HandleDeath looks the human up in humans before the entry is removed, and
        // the GameObject is destroyed last.
        HandleDeath(human);
        humans.Remove(humans.Find(x => x.humanAI == human));
        human.faction.RemoveHuman(human);
        human.OnDestroy();
        Destroy(human.GetGameObject());

    }

    public void SwitchActiveHuman(HumanAI human, bool panToHuman = false)
    {
        // Reselecting the current human or selecting a dead one does nothing, which keeps the
        // panels as they are.
        if ((activeHuman != null && activeHuman.humanAI == human) || (human != null && !human.alive))
        {
            return;
        }
        DeselectCurrentSelection();
        if (human != null)
        {
            GameState.Instance.gameMode = GameMode.People;
            human.SetIsActiveHuman(interactionChainPanel);
            clickHandler.human = human;
            characterPanel.UpdateHuman(human);

            // Stores the wrapper from humans, so a human that isn't tracked there leaves
            // activeHuman null and Update resets the mode to None.
            activeHuman = humans.Find(x => x.humanAI == human);

            GetComponent<TutorialManager>().HasSelected();

            if (panToHuman)
            {
                cameraMovement.PanToPosition(human.GetPosition());
            }
        }
    }

    public void SetActiveHumanGroup(IEnumerable<HumanAI> humanToGroup)
    {
        // Count() is called more than once, so a lazy sequence is enumerated several times; ToList
        // later stores a copy.
        if (humanToGroup == null || humanToGroup.Count() == 0)
        {
            DeselectCurrentSelection();
            if (GameState.Instance.gameMode == GameMode.PeopleGroup)
            {
                GameState.Instance.gameMode = GameMode.None;
            }
            return;
        }

        // A group of one becomes a single active human instead.
        if (humanToGroup.Count() == 1)
        {
            SwitchActiveHuman(humanToGroup.First());
            return;
        }

        DeselectCurrentSelection();
        activeHumanGroup = humanToGroup.ToList();
        humanGroupPanel.UpdateHumanGroup(activeHumanGroup);
        GameState.Instance.gameMode = GameMode.PeopleGroup;
        foreach (var human in activeHumanGroup)
        {
            human.SetIsSelected(true);
        }

    }

    private void DeselectCurrentSelection()
    {
        if (activeHuman != null)
        {
            activeHuman.humanAI.SetIsSelected(false);
            activeHuman.humanAI.SetIsNotActiveHuman();
        }
        if (activeHumanGroup != null)
        {
            foreach (var human in activeHumanGroup)
            {
                human.SetIsSelected(false);
            }
        }
        activeHuman = null;
        activeHumanGroup = null;

    }

    /// <summary>
    /// IDs of 0 or below get a fresh ID from GameState; loaders pass the saved ID so references
    /// stay valid.
    /// </summary>
    public T CreateFaction<T>(long ID = -1) where T : Faction, new()
    {
		var faction = new T();
		faction.ID = ID <= 0 ? GameState.Instance.GetNextID() : ID;
		faction.humanManager = this;
		factions.Add(faction.ID, faction);
        return faction;
    }

    public Faction GetFaction(long ID)
    {
        if(factions.ContainsKey(ID))
        {
            return factions[ID];
        }
        return null;
    }

    public IEnumerable<Faction> GetFactions()
    {
        return factions.Values;
    }

    /// <summary>
    /// Moves every member into the colony with fresh wishes and reuses the icon texture made at
    /// spawn, which is null for anyone spawned without one; the emptied faction is then dropped.
    /// </summary>
    public void AddFactionToColony(Faction faction)
    {
        foreach(HumanAI human in faction.GetHumans())
        {
            human.SetFaction(colonyFaction);
            human.wishManager.ResetWishes();
            colonyFaction.AddHuman(human);
            var humanStuff = humans.Find(x => x.humanAI == human);
            teamPanel.AddHuman(human, humanStuff.renderTexture);
            colonists.Add(humanStuff);
        }
        faction.RemoveAllHumans();
        factions.Remove(faction.ID);

    }

    /// <summary>
    /// Only the faction record is removed; its former members stay in humans.
    /// </summary>
    public void RemoveFaction(Faction faction) {
        faction.RemoveAllHumans();
        factions.Remove(faction.ID);
    }

    /// <summary>
    /// LINQ Average throws on an empty list, so this needs at least one sample taken.
    /// </summary>
    public float GetAverageHappiness()
    {
        return happinessSamples.Average();
    }

    public float GetCurrentHappiness()
    {
        // An empty colony reports 0 rather than averaging an empty sequence.
        if (colonists.Count() == 0)
        {
            return 0;
        }
        return (float)colonists.Average(x => x.humanAI.thoughtSet.GetMood(x.humanAI));
    }

    /// <summary>
    /// Chooses the concrete faction type from the runtime type of each saved entry, then restores
    /// its state.
    /// </summary>
    public void InitFromSerializable(HumanManager.Serializable serial)
    {
        foreach (Faction.Serializable fSer in serial.factions)
        {
            Faction f = null;
            if (fSer is MigrantFaction.Serializable)
            {
                f = this.CreateFaction<MigrantFaction>(fSer.ID);
            }
            else if (fSer is ColonyFaction.Serializable)
            {
                f = this.CreateFaction<ColonyFaction>(fSer.ID);
            }
            else if (fSer is GoblinFaction.Serializable)
            {
                f = this.CreateFaction<GoblinFaction>(fSer.ID);
            }
            else if (fSer is TraderFaction.Serializable)
            {
                f = this.CreateFaction<TraderFaction>(fSer.ID);
            }

            f.InitFromSerialization(fSer);
            // colonyFaction is found again by its saved ID instead of being stored by reference.
            if (serial.colonyFactionID == f.GetID())
            {
                colonyFaction = f;
            }
            maxColonists = serial.maxColonists;
            this.totalEnemiesKilled = serial.totalEnemiesKilled;
            // The saved list object itself is taken, not a copy.
            this.happinessSamples = serial.happinessSamples;
            factions[fSer.ID] = f;

        }
    }

    /// <summary>
    /// A second pass, run once all saved objects exist, so factions can resolve IDs through
    /// references; factions with no saved entry are skipped.
    /// </summary>
    public void InitReferencesFromSerializable(HumanManager.Serializable serial, Dictionary<long, Referenceable> references)
    {
        foreach (var kvp in factions)
        {
            var fSer = serial.factions.FirstOrDefault(x => x.ID == kvp.Key);
            if (fSer != null)
            {
                kvp.Value.InitReferencesFromSerializable(fSer, references);
            }
        }
    }

    /// <summary>
    /// Snapshot of the manager's state at construction; needs colonyFaction to be set, and
    /// happinessSamples refers to the same list the manager holds.
    /// </summary>
    [Serializable]
    public class Serializable
    {
        public List<Faction.Serializable> factions;
        public long colonyFactionID;
        public int maxColonists;
        public int totalEnemiesKilled;
        public List<float> happinessSamples;
        public Serializable(HumanManager humanManager)
        {
            this.factions = humanManager.factions.Values.Select(x => x.GetSerializable()).ToList();
            this.colonyFactionID = humanManager.colonyFaction.GetID();
            this.maxColonists = humanManager.maxColonists;
            this.totalEnemiesKilled = humanManager.totalEnemiesKilled;
            this.happinessSamples = humanManager.happinessSamples;
        }
    }

}
