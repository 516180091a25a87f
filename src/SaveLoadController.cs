/*
 * Saves a whole game session to binary files under the persistent data path, with one folder per
 * game version, and restores it later. A save writes four objects in a fixed order through one
 * shared BinaryFormatter: the version string, a timestamp, the set of active mod IDs, and then a
 * Save snapshot built from the sibling manager components. Loading happens in two steps:
 * LoadFromSlot only stores the slot name in a static field and switches to the loading scene, and
 * Awake on the next controller reads the file back in the same order and hands it to ApplySave.
 * GetExistingSaveDescription reads only the first three objects, so listing saves does not
 * deserialize the game. Each frame, Update polls the quick save and quick load buttons and checks
 * whether an autosave is due.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

/// <summary>
/// GetCurrentSave and ApplySave reach these managers through GetComponent on this same GameObject,
/// so they must sit beside the controller.
/// </summary>
[RequireComponent(typeof(HumanManager))]
[RequireComponent(typeof(ConstructionManager))]
[RequireComponent(typeof(DayTimeController))]
[RequireComponent(typeof(IncidentManager))]
[RequireComponent(typeof(TimeManager))]
[RequireComponent(typeof(TutorialManager))]
[RequireComponent(typeof(SeasonManager))]
[RequireComponent(typeof(WeatherManager))]
[RequireComponent(typeof(GameStatsCollector))]
[RequireComponent(typeof(WorldCreator))]
public class SaveLoadController : MonoBehaviour
{
    /// <summary>
    /// Static so the slot name survives the scene change: LoadFromSlot sets it before loading
    /// "loadingScreen", and Awake of the controller in the next scene reads it.
    /// </summary>
    private static string loadFileName = "";

    /// <summary>
    /// Shared by every instance and by the static helpers; it stays null until InitBinaryFormatter
    /// first runs.
    /// </summary>
    private static BinaryFormatter bf;

    /// <summary>
    /// Unscaled time of the last save attempt, which Update uses to time autosaves. SaveIntoSlot
    /// resets it, so any manual or quick save also pushes back the next autosave.
    /// </summary>
    private float lastSaveTime = 0;

    public SaveLoadController()
    {
        // Builds the shared formatter before Awake or SaveIntoSlot use bf.
        InitBinaryFormatter();
    }

    /// <summary>
    /// Returns the cached formatter if there is one. The first call builds it with a surrogate for
    /// Color values and with SaveSerializationBinder for type resolution, and every later save and
    /// load reuses that setup.
    /// </summary>
    public static BinaryFormatter InitBinaryFormatter()
    {
        if (bf != null)
        {
            return bf;
        }

        // let the binary formatter know how to serialize Color types
        SurrogateSelector ss = new SurrogateSelector();
        // The All state lets the surrogate apply in every serialization context.
        StreamingContext context = new StreamingContext(StreamingContextStates.All);
        ColorSerializationSurrogate colorSurrogate = new ColorSerializationSurrogate();
        ss.AddSurrogate(typeof(Color), context, colorSurrogate);

        bf = new BinaryFormatter();
        bf.SurrogateSelector = ss;
        bf.Binder = new SaveSerializationBinder();

        return bf;
    }


    // Use this for initialization
    void Start()
    {
        // Starts the autosave clock when the scene starts, so the first autosave comes 900 seconds
        // after a load or a new game rather than after the app launched.
        lastSaveTime = Time.unscaledTime;

        SettingsHandler.ApplySettingsToGame();
        // Awake has already acted on this flag by now, because Unity runs Awake before Start.
        // Difficulties not listed below log only "game_started".
        if (GameState.Instance.creatingNewWorld)
        {
            GameStatsCollector.LogGameEvent("game_started");
            switch (GameState.Instance.worldSettings.difficulty)
            {
                case Difficulty.Calm:
                    GameStatsCollector.LogGameEvent("difficulty_calm");
                    break;
                case Difficulty.Exciting:
                    GameStatsCollector.LogGameEvent("difficulty_exciting");
                    break;
                case Difficulty.Dangerous:
                    GameStatsCollector.LogGameEvent("difficulty_dangerous");
                    break;
            }
            
        }
        else
        {
            GameStatsCollector.LogGameEvent("game_loaded");
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetButtonDown("QuickLoad"))
        {
            LoadFromSlot("quick");
        }

        if (Input.GetButtonDown("QuickSave"))
        {
            SaveIntoSlot("quick");
        }

        // 900 seconds is 15 minutes of unscaled time, so pausing or changing game speed does not
        // change the interval.
        if (Time.unscaledTime - lastSaveTime > 900f)
        {
            Autosave();
        }
    }

    public void LoadTest()
    {
        LoadFromSlot("test");
    }

    public void SaveTest()
    {
        SaveIntoSlot("test");
    }

    /// <summary>
    /// Rotates through three slots, choosing one that has never been written (it sorts as 0) or
    /// else the one with the oldest save time. For example, if slot 1 was saved at 10:00, slot 2 at
    /// 10:15 and slot 3 never, slot 3 is chosen, and next time slot 1 is. OrderBy is stable, so
    /// when all three are missing "Autosave 1" wins.
    /// </summary>
    public void Autosave()
    {
        var names = new List<string>() { "Autosave 1", "Autosave 2", "Autosave 3" };
        var possibleAutosaveDescriptions = names.Select(x => new Pair<string, SaveDescription>(x, GetExistingSaveDescription(x)));
        var chosenAutosave = possibleAutosaveDescriptions.OrderBy(pair => pair.second == null ? 0 : pair.second.dateTime.Ticks).First();

        var autosaveName = chosenAutosave.first;
        SaveIntoSlot(autosaveName);
        NotificationPanel.ShowNotification(NotificationMessage.AutosaveComplete);
        print("Autosave complete: " + autosaveName);
    }

    /// <summary>
    /// Returns null on success or an error message. The order of the four Serialize calls is the
    /// file format, and GetExistingSaveDescription and Awake must read in exactly this order.
    /// </summary>
    public string SaveIntoSlot(string name)
    {
        lastSaveTime = Time.unscaledTime;

        if (GameState.Instance.gameMode == GameMode.GameOver)
        {
            return "Can't save when game is over";
        }

        Save save = GetCurrentSave();

        // create the directory
        if (!Directory.Exists(GetCurrentVersionDirectoryPath()))
        {
            Directory.CreateDirectory(GetCurrentVersionDirectoryPath());
        }
        // File.Create replaces any existing slot file, and always in the current version folder,
        // even if an older copy sits in another compatible folder.
        FileStream file = File.Create(GetCurrentVersionFilePath(name));

        string version = Application.version;
        bf.Serialize(file, version);

        DateTime saveTime = DateTime.Now;
        bf.Serialize(file, saveTime);

        // Only mods marked active are recorded, so a save description can show which mods a save
        // was made with.
        HashSet<string> enabledModIDs = AssetBundleLoader.loadedMods.Where(x => x.Value.active).Select(x => x.Key).ToHashSet();
        bf.Serialize(file, enabledModIDs);

        // now save the actual game
        bf.Serialize(file, save);
        file.Close();

        GameStatsCollector.LogGameEvent("game_saved");

        return null;
    }

    /// <summary>
    /// Uses the same path scheme as FindExistingFile and returns true as soon as any compatible
    /// version folder holds the file.
    /// </summary>
    public static bool DoesFileExist(string name)
    {
        foreach (var version in GlobalConsts.GetCompatibleVersions())
        {
            if (File.Exists(Application.persistentDataPath + "/saves/" + version + "/" + name + ".sav"))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Does not read the file itself. It records the name, marks the session as a load, and
    /// switches scenes, and Awake of the controller in the new scene does the reading. The name is
    /// stored even when the file is missing, and in that case the message is returned and no scene
    /// change happens.
    /// </summary>
    public static string LoadFromSlot(string name)
    {
        loadFileName = name;

        if (DoesFileExist(name))
        {
            GameState.Instance.creatingNewWorld = false;
            SceneManager.LoadScene("loadingScreen");
            return null;
        }
        else
        {
            return "Unable to find save file: " + name;
        }
    }

    // ======================================================================= //

    // Save/Load-related static functions:
    public static string GetCurrentVersionDirectoryPath()
    {
        // A slot named "quick" thus maps to
        // persistentDataPath/saves/{Application.version}/quick.sav.
        return Application.persistentDataPath + "/saves/" + Application.version + "/";
    }

    public static string GetCurrentVersionFilePath(string partialName)
    {
        return GetCurrentVersionDirectoryPath() + partialName + ".sav";
    }

    /// <summary>
    /// Static and callable from menus before any controller exists, so it builds the formatter
    /// itself. It stops after the three header objects and never reads the Save body. It returns
    /// null when no compatible version folder holds the file.
    /// </summary>
    public static SaveDescription GetExistingSaveDescription(string partialName)
    {
        InitBinaryFormatter();

        var maybePath = FindExistingFile(partialName);
        if (maybePath == null)
        {
            return null;
        }
        FileStream file = File.Open(maybePath, FileMode.Open);

        string version = (string)bf.Deserialize(file);

        DateTime dateTime = (DateTime)bf.Deserialize(file);

        HashSet<string> enabledModIds = (HashSet<string>)bf.Deserialize(file);

        file.Close();
        return new SaveDescription(version, dateTime, enabledModIds);
    }

    /// <summary>
    /// Returns the path to the file that existed, or null if no file exists.
    /// </summary>
    public static string FindExistingFile(string partialName)
    {
        // When the same name exists in several version folders, the first match in
        // GetCompatibleVersions order wins, both here and in loading.
        foreach (var version in GlobalConsts.GetCompatibleVersions())
        {
            var filePath = Application.persistentDataPath + "/saves/" + version + "/" + partialName + ".sav";
            if (File.Exists(filePath))
            {
                return filePath;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the file names (without extensions) of all saved savegames, in no particular order.
    /// </summary>
    public static IEnumerable<string> GetExistingSavegames()
    {
        // A name saved under two compatible versions is yielded once per folder, so callers may
        // see duplicates.
        foreach (var version in GlobalConsts.GetCompatibleVersions())
        {
            var savegameDirectory = Application.persistentDataPath + "/saves/" + version;
            if (Directory.Exists(savegameDirectory))
            {
                DirectoryInfo dir = new DirectoryInfo(savegameDirectory);
                // Drops the four-character ".sav" suffix, so "Autosave 1.sav" yields "Autosave 1".
                foreach (var filePath in dir.GetFiles().Where(x => x.Name.EndsWith(".sav")).Select(x => x.Name.Substring(0, x.Name.Length - 4)))
                {
                    yield return filePath;
                }
            }
        }
    }

    /// <summary>
    /// Runs when the game scene loads and decides between restoring loadFileName and generating a
    /// new world. The game mode stays None until a load fully succeeds, and any exception is
    /// reported and shown on the error screen instead of propagating.
    /// </summary>
    private void Awake()
    {
        try
        {
            // Static registries are reset first, before new objects are created or registered
            // during this load or generation.
            InteractableBookkeeper.Reset();
            ModalManager.GameStarted();

            GameState.Instance.gameMode = GameMode.None;
            if (!GameState.Instance.creatingNewWorld)
            {
                // Load the file:
                var path = FindExistingFile(loadFileName);
                if (path != null)
                {
                    FileStream file = File.Open(path, FileMode.Open);
                    string version = (string)bf.Deserialize(file);
                    // Accepts the running version or any version GetCompatibleVersions lists.
                    if ((version != Application.version) && !GlobalConsts.GetCompatibleVersions().Contains(version))
                    {
                        Debug.LogError("Can't load " + path + " because it is version " + version + " while the game is version " + Application.version);
                        SceneManager.LoadScene("mainMenuBackground");
                    }

                    // The save time and mod IDs are read only to move the stream past them to the
                    // Save object, and they are not used afterwards.
                    DateTime saveTime = (DateTime)bf.Deserialize(file);
                    HashSet<String> enabledModIds = (HashSet<String>)bf.Deserialize(file);

                    Save save = (Save)bf.Deserialize(file);
                    file.Close();

                    ApplySave(save);
                    GameState.Instance.gameMode = GameMode.People;

                }
                else
                {
                    // Reached when the file found by LoadFromSlot can no longer be found, and the
                    // catch below turns this into the error screen.
                    throw new Exception("File not found after loading!");
                }
            }
            else // New world:
            {

                GameState.SetGameState(null);
                if (WorldSettings.createGameSettings != null) // if run is moddded, store its gamestate in GameState
                {
                    GameState.Instance.worldSettings = WorldSettings.createGameSettings;
                }

                ResearchManager.ResetInstance();
                // World generation is skipped while TestManager reports that tests are run.
                if (!TestManager.DoesRunTests())
                {
                    GetComponent<WorldCreator>().GenerateWorld();
                   
                }
            }

            
        }
        catch (Exception e)
        {
            ExceptionReporter.LogException(e.Message, e.StackTrace);

            ErrorScreen.ShowError(e.Message + "\n\n " + e.StackTrace);
        }
    }

    /// <summary>
    /// Builds a snapshot by wrapping each manager and world object in its Serializable form. The
    /// flag is cleared on the live GameState before it is stored, so a loaded save takes the load
    /// path.
    /// </summary>
    private Save GetCurrentSave()
    {
        Save save = new Save();

        save.seed = GetComponent<WorldCreator>().seed;

        GameState.Instance.creatingNewWorld = false;
        save.gameState = GameState.Instance;

        save.dayTime = new DayTimeController.Serializable(GetComponent<DayTimeController>());
        save.seasonManager = new SeasonManager.Serializable(GetComponent<SeasonManager>());
        save.weatherManager = new WeatherManager.Serializable(GetComponent<WeatherManager>());

        save.researchManager = new ResearchManager.Serializable(ResearchManager.Instance);

        save.cameraMovement = new CameraMovement.Serializable(Camera.main.GetComponent<CameraMovement>());

        save.humanManager = new HumanManager.Serializable(GetComponent<HumanManager>());

        save.incidentManager = new IncidentManager.Serializable(GetComponent<IncidentManager>());

        // Only furniture that reports IsPlaced is written.
        save.furniture = FurnitureFactory.GetFurnitures()
            .Where(x => x.IsPlaced())
            .Select(x => new Furniture.Serializable(x))
            .ToList();
        save.humans = GetComponent<HumanManager>().GetHumans()
            .Select(x => new HumanAI.Serializable(x))
            .ToList();


        save.floors = GetComponent<ConstructionManager>().GetFloors().Select(x => new Floor.Serializable(x)).ToList();
        save.walls = GetComponent<ConstructionManager>().GetWalls().Select(x => new Wall.Serializable(x)).ToList();

        save.equipmentManager = new EquipmentManager.Serializable(GetComponent<EquipmentManager>());
        save.timeManager = new TimeManager.Serializable(GetComponent<TimeManager>());
        save.tutorialManager = new TutorialManager.Serializable(GetComponent<TutorialManager>());
        save.gameStatsCollector = new GameStatsCollector.Serializable(GetComponent<GameStatsCollector>());

        return save;
    }

    /// <summary>
    /// Restores in dependency order: it regenerates the world, sets the game state, initializes
    /// managers that need nothing else, creates every referenceable object and registers it by ID,
    /// and finally resolves cross-references against that map. Moving a reference pass above the
    /// creation loops would leave IDs unresolved. A duplicate ID makes Dictionary.Add throw, which
    /// ends in Awake's catch.
    /// </summary>
    void ApplySave(Save save)
    {
        // Reset before furniture is recreated below.
        Furniture.totalWealth = 0;

        Dictionary<long, Referenceable> idToReferenceable = new Dictionary<long, Referenceable>();

        var isRunningTest = TestManager.IsRunningTest();
        // The world is regenerated from the stored seed, not read from the file.
        GetComponent<WorldCreator>().GenerateWorld(save.seed, false, isRunningTest, true);

        GameState.SetGameState(save.gameState);

        // Init stuff that doesn't depend on other stuff in the list:
        GetComponent<DayTimeController>().InitFromSerializable(save.dayTime);
        GetComponent<SeasonManager>().InitFromSerializable(save.seasonManager);
        GetComponent<WeatherManager>().InitFromSerializable(save.weatherManager);
        ResearchManager.Instance.InitFromSerializable(save.researchManager);

        Camera.main.GetComponent<CameraMovement>().InitWithSerializable(save.cameraMovement);

        GetComponent<HumanManager>().InitFromSerializable(save.humanManager);

        GetComponent<IncidentManager>().InitWithSerializable(save.incidentManager);

        GetComponent<TimeManager>().InitFromSerializable(save.timeManager);
        GetComponent<TutorialManager>().InitFromSerializable(save.tutorialManager);
        GetComponent<GameStatsCollector>().InitFromSerializable(save.gameStatsCollector);

        // Create referenceable shells for referenceable stuff:
        foreach (var gameEvent in GetComponent<IncidentManager>().currentEvents)
        {
            idToReferenceable.Add(gameEvent.GetID(), gameEvent);
        }
        foreach (var faction in GetComponent<HumanManager>().GetFactions())
        {
            idToReferenceable.Add(faction.GetID(), faction);
        }
        foreach (var furnitureSerial in save.furniture)
        {
            var furniture = FurnitureFactory.GetFurniture(furnitureSerial, null, false);
            idToReferenceable.Add(furniture.GetID(), furniture);
        }
        foreach (var serial in save.humans)
        {
            var human = GetComponent<HumanManager>().SpawnHuman(serial);
            idToReferenceable.Add(human.GetID(), human);
        }


        foreach (var serial in save.floors)
        {
            var instantiatedFloor = GetComponent<ConstructionManager>().CreateFloor(serial);
            idToReferenceable.Add(instantiatedFloor.GetID(), instantiatedFloor);

        }
        foreach (var serial in save.walls)
        {
            var instantiatedWall = GetComponent<ConstructionManager>().CreateWall(serial);
            idToReferenceable.Add(instantiatedWall.GetID(), instantiatedWall);
        }

        
        // Finalize another pass using created stuff:
        foreach (var serial in save.humans)
        {
            // Each human is looked up again by its ID in the manager's list, and a saved human
            // with no match is skipped without an error.
            var possibleHumans = GetComponent<HumanManager>().GetHumans().Where(x => x.GetID() == serial.ID);
            if (possibleHumans.Count() > 0)
            {
                possibleHumans.First().InitReferencesFromSerializable(serial, idToReferenceable);
            }
        }

        GetComponent<HumanManager>().InitReferencesFromSerializable(save.humanManager, idToReferenceable);
        GetComponent<IncidentManager>().InitReferencesFromSerializable(save.incidentManager, idToReferenceable);


        // Furniture and equipment references are resolved last, after humans and managers are
        // wired.
        FurnitureFactory.InitReferencesFromSerializable(save.furniture, idToReferenceable);
        GetComponent<EquipmentManager>().InitReferencesFromSerializable(save.equipmentManager, idToReferenceable);

    }
}

/// <summary>
/// Plain snapshot written as the last object of a save file. BinaryFormatter stores field names and
/// types, so renaming, retyping or removing a field affects reading saves that already exist.
/// </summary>
[Serializable]
internal class Save
{
    /// <summary>
    /// Seed from which ApplySave regenerates the world before it restores the rest.
    /// </summary>
    public int seed;

    public List<Furniture.Serializable> furniture = new List<Furniture.Serializable>();
    public GameState gameState;

    public DayTimeController.Serializable dayTime;
    public SeasonManager.Serializable seasonManager;
    public WeatherManager.Serializable weatherManager;

    public ResearchManager.Serializable researchManager;
    public CameraMovement.Serializable cameraMovement;

    public List<HumanAI.Serializable> humans = new List<HumanAI.Serializable>();
    public List<WorldTarget.Serializable> walkTargets = new List<WorldTarget.Serializable>();

    public IncidentManager.Serializable incidentManager;

    public HumanManager.Serializable humanManager;
    public EquipmentManager.Serializable equipmentManager;
    public TimeManager.Serializable timeManager;
    public TutorialManager.Serializable tutorialManager;
    public GameStatsCollector.Serializable gameStatsCollector;

    public List<Floor.Serializable> floors = new List<Floor.Serializable>();
    public List<Wall.Serializable> walls = new List<Wall.Serializable>();
}
