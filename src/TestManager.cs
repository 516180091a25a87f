/*
 * Runs a fixed list of scripted gameplay tests, repeating the whole list repetitions times, and
 * then quits the application. For each test, TestManager resets world settings and loads the
 * loading screen scene. OnLevelWasLoaded starts the test once the scene named "scene" is active.
 * Update then initializes the test on its first frame and advances its Update enumerator one step
 * per frame until the enumerator ends or yields Done. Test subclasses build their scenarios with
 * base class helpers for world generation, colonist placement, furniture spawning and game-time
 * waits. The static Instance survives scene loads and lets other code ask whether tests are
 * running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Yielded by a test's Update enumerator: WaitFrame resumes it on the next frame and Done ends the
/// test; running out of items ends it too.
/// </summary>
public enum TestResult
{
	WaitFrame,
	Done
}


public class TestManager : MonoBehaviour
{
	/// <summary>
	/// False while a test world is still loading, and whenever no manager has claimed Instance.
	/// </summary>
	public static bool IsRunningTest()
	{
		return Instance != null && Instance.isRunningTest;
	}

    public static bool DoesRunTests()
    {
		return Instance != null && Instance.runTests;
    }

    /// <summary>
    /// Set true by OnLevelWasLoaded and false by StartTest; Update does nothing while it is false.
    /// </summary>
    public bool isRunningTest { get; private set; }


	public bool runTests;
    /// <summary>
    /// Handed to each test's Init, which applies it through SetDefaultTimeState.
    /// </summary>
    public TimeState testTimeState = TimeState.Hyperspeed;
	/// <summary>
	/// Claimed in Start by the first manager whose runTests is set; later managers leave it alone.
	/// </summary>
	[NonSerialized]
	public static TestManager Instance;
	[NonSerialized]
	public string testWorld;

	/// <summary>
	/// Set by StartTest so OnLevelWasLoaded only reacts to the load this manager started; scene
	/// reloads made inside a test leave it false and are ignored.
	/// </summary>
	bool isLoadingTestWorld;
	bool isTestDone;

	/// <summary>
	/// Counts frames since the test scene became active; frame 1 triggers initialization.
	/// </summary>
	int testFrame;

	/// <summary>
	/// The whole list runs this many times; repetitionsLeft counts the passes still to go,
	/// including the current one.
	/// </summary>
	int repetitions = 10;
	int repetitionsLeft;

	List<Test> testList = new List<Test>
	{
		new RawFoodTest(),
		new SimpleMealTest(),
		new AllergicFoodTest(),
		new MealHistorySerializationTest(),
		new SwitchFightTargetTest(),
		new InteractionSaveLoadTest(),
        new SaveLoadClothesTest(),
		new ResearchProductionTest(),
    };
	/// <summary>
	/// When set, only this test runs. Once it finishes, StartNextTest takes its else branch,
	/// decrementing repetitionsLeft and recursing until it reaches zero, and then the application
	/// quits.
	/// </summary>
	Test singleTest = null;
	int testListIndex;
	Test currentTest;
	/// <summary>
	/// Created once per test on its first frame and stepped by Update.
	/// </summary>
	IEnumerator<TestResult> currentTestEnumerator;


    public TestManager()
    {
        isRunningTest = false;

        repetitionsLeft = repetitions;
	}

	void Start()
	{
		// Only the first manager with runTests enabled takes over; DontDestroyOnLoad keeps it
		// alive through the LoadScene calls made by StartTest.
		if (Instance == null && runTests)
        {
			// persist over world reloads
			DontDestroyOnLoad(gameObject);

			Instance = this;
			if (singleTest != null)
            {
				StartTest(singleTest);
            }
			else
            {
				StartNextTest();
            }
        }
    }

	void StartNextTest()
	{
		if (singleTest == null && testListIndex < testList.Count())
		{
			// Zero-based number of the test across all passes: with 8 tests, index 2 in the third
			// pass (repetitionsLeft 8) gives 2 + 2 * 8 = 18.
			int nr = testListIndex + (repetitions - repetitionsLeft) * testList.Count();
			print("Starting test no. " + nr);

			// The index moves past the test before it starts, so it always points at the next one
			// to run.
			testListIndex++;
			StartTest(testList[testListIndex - 1]);
        }
        else
        {
			// End of the list means one pass is finished; the recursive call restarts at index 0
			// while passes remain, otherwise the application quits.
			repetitionsLeft--;
            if (repetitionsLeft > 0)
            {
				testListIndex = 0;
				StartNextTest();
            }
            else
            {
				print("All tests done at " + GetDateString());
				Application.Quit();
			}
        }
	}

	void StartTest(Test test)
	{
		currentTest = test;
		
		// Flags GameState that a new world is being created for this test.
		GameState.Instance.creatingNewWorld = true;
		testWorld = "testWorld";

		// remove old settings
		WorldSettings.createGameSettings = new WorldSettings();

		// isRunningTest is cleared so Update stays idle while the loading screen and test scene
		// load; isTestDone is reset so the new test isn't treated as finished at once.
		isLoadingTestWorld = true;
		isRunningTest = false;
		isTestDone = false;
		SceneManager.LoadScene("loadingScreen");
	}

	void OnLevelWasLoaded(int level)
	{
		// Ignores the loading screen itself and any load this manager didn't start, such as the
		// reloads inside the save/load tests.
		if (!isLoadingTestWorld || SceneManager.GetActiveScene().name != "scene")
        {
			return;
		}

		isLoadingTestWorld = false;
		isRunningTest = true;

		// Reset so the next Update counts frame 1 and initializes the new test.
		testFrame = 0;
	}

	void Update()
	{
		if (!isRunningTest)
        {
			return;
        }

		// Finishing takes one extra frame: the step that sets isTestDone only flags it, and the
		// next Update reports progress and moves on.
		if (isTestDone)
        {
			// testListIndex already points past the finished test, so the count is one-based. With
			// 8 tests and 10 passes, the first test prints 1 * 100 / 80 = 1% and the last prints
			// 80 * 100 / 80 = 100%; integer division drops fractions.
			int nr = testListIndex + (repetitions - repetitionsLeft) * testList.Count();
			int maxNr = testList.Count() * repetitions;
			print(currentTest.GetType() + " done at " + GetDateString() + "   (" + nr*100/maxNr + "%)");
			StartNextTest();
			return;
		}

		testFrame++;
		// Init generates the world, so it runs only after the scene has had one Update; the
		// enumerator is built once and always receives testFrame 1.
		if (testFrame == 1)  // after first frame, initialize
        {
			currentTest.Init(testTimeState);
			currentTestEnumerator = currentTest.Update(testFrame).GetEnumerator();
		}

		// Pans the camera toward the colonists' average position every frame, before the test
		// steps.
		currentTest.SetCameraToColonists();
		// Running out of items and yielding Done both end the test.
		if (!currentTestEnumerator.MoveNext() || currentTestEnumerator.Current == TestResult.Done)
		{
			isTestDone = true;
		}
	}

	static string GetDateString()
	{
		// The backslash makes the hyphen a literal, so the date and time parts are all joined by
		// hyphens.
		return System.DateTime.Now.ToString("yyyy-MM-dd\\-HH-mm-ss");
	}
}


/// <summary>
/// Base for scripted scenarios: a subclass yields TestResult values from Update and uses these
/// helpers to set up the world and wait on game time.
/// </summary>
public abstract class Test
{
	/// <summary>
	/// Kept so SetDefaultTimeState can reapply the speed chosen by the manager.
	/// </summary>
	TimeState testTimeState;

	public GameObject worldScripts;
    public GameObject mainCamera;
	protected HumanManager humanManager;

	public abstract IEnumerable<TestResult> Update(int testFrame);

    /// <summary>
    /// Called by TestManager on the test's first frame; stores the time state before the shared
    /// setup runs.
    /// </summary>
    public void Init(TimeState timeState)
    {
        this.testTimeState = timeState;

        Init();
    }


	/// <summary>
	/// Looks up scene objects by tag and calls GenerateWorld. Tests call it again after a
	/// save/load, because the reloaded scene holds new objects, so GenerateWorld also runs again.
	/// </summary>
	protected void Init()
    {
        worldScripts = GameObject.FindWithTag("WorldScripts");
        mainCamera = GameObject.FindWithTag("MainCamera");
        worldScripts.GetComponent<WorldCreator>().GenerateWorld(100, false, true, true);
        humanManager = worldScripts.GetComponent<HumanManager>();

		SetDefaultTimeState();
	}

    protected void SetDefaultTimeState()
    {
        worldScripts.GetComponent<TimeManager>().SetTimeState(testTimeState, false, false);
    }

	/// <summary>
	/// Lines the living colonists up along x, 2 units apart, starting at (232, 0, 222). With
	/// humanCount 1, the second colonist is moved far away and loses 300 health, so that case needs
	/// at least two living humans. Any other count leaves all colonists in the line.
	/// </summary>
	protected void InitHumans(int humanCount = 2)
    {
        Vector3 pos = new Vector3(232, 0f, 222);
        foreach (HumanAI human in humanManager.colonyFaction.GetLivingHumans())
        {
            human.SetPosition(pos);
            pos = pos + new Vector3(2, 0f, 0);
        }
        if (humanCount == 1)
        {
            var xs = humanManager.colonyFaction.GetLivingHumans().ToList();
            xs[1].SetPosition(new Vector3(400, 0f, 222)); //somewhere isolated.
            xs[1].AddAttribute(HumanAttribute.Health, -150f);
            xs[1].AddAttribute(HumanAttribute.Health, -150f);
        }

        mainCamera.GetComponent<CameraMovement>().SetCameraPos(new Vector3(230f, 0f, 215f), 0.3f);
		SetCameraToColonists(true);
	}

    /// <summary>
    /// Averages the x and z of living colonists that pass IsValid, with y fixed at 0, and returns
    /// false without moving the camera when there are none. With warp the camera jumps there;
    /// otherwise it pans.
    /// </summary>
    public bool SetCameraToColonists(bool warp = false)
    {
        if (humanManager.colonyFaction.GetLivingHumanCount() == 0)
        {
            return false;
        }
		var positions = humanManager.colonyFaction.GetLivingHumans().Where(x => x.IsValid()).Select(x => x.GetPosition());
        if (positions.Count() == 0)
        {
            return false;
        }
		var humansAveragePos = new Vector3(positions.Average(x => x.x), 0f, positions.Average(x => x.z));

        if (warp)
        {

			mainCamera.GetComponent<CameraMovement>().SetCameraPos(humansAveragePos, -1f);
		}
		else
        {
			mainCamera.GetComponent<CameraMovement>().PanToPosition(humansAveragePos);
        }
        return true;

	}

    /// <summary>
    /// Places furniture owned by the colony; passing isBuilt false leaves it waiting for
    /// construction, which ResearchProductionTest relies on.
    /// </summary>
    public Furniture SpawnColonyFurniture(string name, Vector3 pos, bool isBuilt = true)
	{
		Furniture f = FurnitureFactory.GetFurniture(name);
		f.SetPosition(pos);
        f.SetOwner(humanManager.colonyFaction);
        f.SetIsPlaced(true);
        f.SetIsBuilt(isBuilt);
        return f;
	}

    public void InitGoblinVillage()
    {
        SpawnWorldFurniture("enemyTotem", new Vector3(280, 0, 210));

        SpawnWorldFurniture("enemyHouse", new Vector3(280, 0, 215));
        SpawnWorldFurniture("enemyHouse", new Vector3(280, 0, 220));
    }

    /// <summary>
    /// Like SpawnColonyFurniture, but no owner is set and the furniture is always built.
    /// </summary>
    public Furniture SpawnWorldFurniture(string name, Vector3 pos)
    {
        var f = FurnitureFactory.GetFurniture(name);
        f.SetPosition(pos);
		f.SetIsPlaced(true);
		f.SetIsBuilt(true);
		return f;
    }



    /// <summary>
    /// Measures TimeManager.totalGameTime, so fewer frames pass at faster time states; a
    /// non-positive duration yields nothing. Callers forward its items with foreach.
    /// </summary>
    public IEnumerable<TestResult> Wait(float seconds)
	{
		float startTime = TimeManager.totalGameTime;
        while ((TimeManager.totalGameTime - startTime) < seconds)
        {
			yield return TestResult.WaitFrame;
		}
    }
}


/// <summary>
/// See how humans eat raw food and then try to cook a meal
/// </summary>
public class RawFoodTest : Test
{
	public override IEnumerable<TestResult> Update(int testFrame)
	{
        InitHumans();

        GameState.Instance.GetResource(Resource.FoodRawEdible);
        GameState.Instance.GetResource(Resource.SimpleMeal);

		SpawnColonyFurniture("appleBasket", new Vector3(230f, 0f, 218f), true);
		SpawnColonyFurniture("foodShelfCampfire", new Vector3(230, 0, 208), true);

		// start timing in future frame
		yield return TestResult.WaitFrame;

		// Hunger is lowered by 1 for every living colonist before the 40 game-second observation
		// window.
		humanManager.colonyFaction.GetLivingHumans().ToList().ForEach(x => x.AddAttribute(HumanAttribute.Hunger, -1));

        foreach (var waitResult in Wait(40f))
        {
			yield return waitResult;
		}
        yield return TestResult.Done;
	}
}

/// <summary>
/// See if human can cook simple meal
/// </summary>
public class SimpleMealTest : Test
{
	public override IEnumerable<TestResult> Update(int testFrame)
	{
		InitHumans();

		// Unlike RawFoodTest, the colony starts with 10 of each baked food.
		GameState.Instance.AddResource(Resource.BakedApple, 10);
		GameState.Instance.AddResource(Resource.BakedPotato, 10);
		GameState.Instance.AddResource(Resource.BakedTomato, 10);

		GameState.Instance.GetResource(Resource.FoodRawEdible);
		GameState.Instance.GetResource(Resource.SimpleMeal);

		SpawnColonyFurniture("appleBasket", new Vector3(230f, 0f, 218f), true);
		SpawnColonyFurniture("foodShelfCampfire", new Vector3(230, 0, 208), true);

        // start timing in future frame
		yield return TestResult.WaitFrame;

		humanManager.colonyFaction.GetLivingHumans().ToList().ForEach(x => x.AddAttribute(HumanAttribute.Hunger, -1));

		foreach (var waitResult in Wait(40f))
		{
			yield return waitResult;
		}

		yield return TestResult.Done;
	}
}

public class AllergicFoodTest : Test
{
	public override IEnumerable<TestResult> Update(int testFrame)
	{
        InitHumans();

        // The first living colonist gets the potato allergy unless it already has it, so the setup
        // holds whatever traits the world generated.
        var allergicGuy = humanManager.colonyFaction.GetLivingHumans().First();
        if (!allergicGuy.traitSet.HasTrait(TraitType.AllergicToPotatoes))
        {
            allergicGuy.traitSet.AddTrait(TraitType.AllergicToPotatoes, allergicGuy);
        }

        // After clearing, the only resources added are 10 strawberries and 10 baked potatoes.
        GameState.Instance.ClearResources();

        GameState.Instance.AddResource(Resource.Strawberry, 10);
        GameState.Instance.AddResource(Resource.BakedPotato, 10);

        GameState.Instance.GetResource(Resource.BakedPotato);
        GameState.Instance.GetResource(Resource.Strawberry);

        SpawnColonyFurniture("appleBasket", new Vector3(230f, 0f, 218f), true);
        SpawnColonyFurniture("foodShelfCampfire", new Vector3(230, 0, 208), true);

        yield return TestResult.WaitFrame;

        // Only the allergic colonist is made hungry.
        allergicGuy.AddAttribute(HumanAttribute.Hunger, -1);

        foreach (var waitResult in Wait(40f))
        {
            yield return waitResult;
        }
		yield return TestResult.Done;
	}
}

public class MealHistorySerializationTest : Test
{
	public override IEnumerable<TestResult> Update(int testFrame)
	{
        // One colonist stays near the shelf; InitHumans(1) sends the other far away.
        InitHumans(1);
        var humans = humanManager.colonyFaction.GetLivingHumans().ToList();

        SpawnColonyFurniture("foodShelfCampfire", new Vector3(230, 0, 208), true);
        GameState.Instance.AddResource(Resource.BakedPotato, 10);

        var human = humans[0];
		human.SetPosition(new Vector3(222, 0f, 222f));
		human.AddAttribute(HumanAttribute.Hunger, -1);
		var humanID = human.GetID();

		// Loops until hunger has risen to at least 0.8, then waits three more frames before
		// saving.
		while (human.hunger < 0.8f)
		{
			yield return TestResult.WaitFrame;
		}
		for (int i = 0; i < 3; ++i) yield return TestResult.WaitFrame;

		worldScripts.GetComponent<SaveLoadController>().SaveTest();
		yield return TestResult.WaitFrame;

		worldScripts.GetComponent<SaveLoadController>().LoadTest();
		yield return TestResult.WaitFrame;

		// After LoadTest, waits until the scene named "scene" is active again; TestManager ignores
		// this load because its isLoadingTestWorld is false.
		while (SceneManager.GetActiveScene().name != "scene")
		{
			yield return TestResult.WaitFrame;
		}
		for (int i = 0; i < 3; ++i) yield return TestResult.WaitFrame;
		// Re-fetches worldScripts, mainCamera and humanManager from the loaded scene.
		Init();

		// First throws InvalidOperationException if no living colonist has the saved ID.
		var loadedHuman = humanManager.colonyFaction.GetLivingHumans().First(x => x.GetID() == humanID);


		yield return TestResult.Done;
	}
}

public class SwitchFightTargetTest : Test
{
	public override IEnumerable<TestResult> Update(int testFrame)
	{
        InitHumans();
        InitGoblinVillage();

        var colonists = humanManager.colonyFaction.GetLivingHumans().ToList();

        SpawnColonyFurniture("foodShelfCampfire", new Vector3(226, 0, 220), true);
        yield return TestResult.WaitFrame;

        // colonists[1] loses 300 health in two steps; colonists[0] is the one the test then
        // follows.
        colonists[1].AddAttribute(HumanAttribute.Health, -150f);
        colonists[1].AddAttribute(HumanAttribute.Health, -150f);

        foreach(var waitResult in Wait(50f))
        {
            yield return waitResult;
        }

        // Cheats in an attack with the argument 2; its goblinAttackers supply the new target
        // below.
        var enemyAttack = worldScripts.GetComponent<IncidentManager>().CheatEnemyAttack(2);

        var lonelyHero = colonists[0];
        // Waits until the hero's current interaction is a fight, then switches to VeryFast until
        // health falls to 90% of max or lower.
        while(!Interactable.IsFighting(lonelyHero.GetCurrentInteraction()))
        {
            yield return TestResult.WaitFrame;
        }

        worldScripts.GetComponent<TimeManager>().SetTimeState(TimeState.VeryFast, true, false);

        while (lonelyHero.health / lonelyHero.maxHealth > 0.9f)
        {
            yield return TestResult.WaitFrame;
        }

        var fightPartner = lonelyHero.GetCurrentInteractionInfo().interactable;
        // Picks an attacker other than the one holding the current fight partner; FirstOrDefault
        // returns null if there is none.
        var otherHero = enemyAttack.goblinAttackers.Where(x => x != fightPartner.GetPrimaryHolder<HumanAI>()).FirstOrDefault();
        lonelyHero.SetCurrentTask(new InteractionInfo(Interaction.Fight, otherHero.GetInteractable(), null, false, InteractionPanel.GetInteractionDefaultPriority(Interaction.Fight)));

        foreach(var waitResult in Wait(6f))
        {
            yield return waitResult;
        }

        yield return TestResult.Done;
	}
}

public class InteractionSaveLoadTest : Test
{
	public override IEnumerable<TestResult> Update(int testFrame)
	{
        InitHumans();

        // trees
        SpawnWorldFurniture("tree_01", new Vector3(225, 0, 235));
        SpawnWorldFurniture("tree_01", new Vector3(230, 0, 235));
        SpawnWorldFurniture("tree_01", new Vector3(235, 0, 235));


        yield return TestResult.WaitFrame;


        var human = humanManager.colonyFaction.GetLivingHumans().First();

        var humanID = human.GetID();

        var treeRestrictions = new List<InteractionRestriction>()
        {
            new InteractionRestrictionResource(Resource.Wood)
        };

        // Searches within 20 units for something yielding wood; the three trees above are placed
        // for this.
        var actualGatherTarget = human.SearchForInteractableWithInteraction(Interaction.GatherResource, 20, treeRestrictions, true);

        // start doing some interactions:
        human.SetCurrentTask(new InteractionInfo(Interaction.GatherResource, actualGatherTarget, treeRestrictions, false, InteractionPanel.GetInteractionDefaultPriority(Interaction.GatherResource)));


        // wait 3 frames so the tasks are set
		for (int i = 0; i < 3; ++i) yield return TestResult.WaitFrame;

        // Saved while the gather task is active; after the reload the colonist is found again by
        // ID.
        worldScripts.GetComponent<SaveLoadController>().SaveTest();
        yield return TestResult.WaitFrame;


        worldScripts.GetComponent<SaveLoadController>().LoadTest();
		yield return TestResult.WaitFrame;

		while (SceneManager.GetActiveScene().name != "scene")
		{
			yield return TestResult.WaitFrame;
		}

        for (int i = 0; i < 3; ++i) yield return TestResult.WaitFrame;

        Init();

        var loadedHuman = humanManager.colonyFaction.GetLivingHumans().First(x => x.GetID() == humanID);

		yield return TestResult.Done;
	}
}

public class SaveLoadClothesTest : Test
{
    public override IEnumerable<TestResult> Update(int testFrame)
    {
        // Ends on its first step, after Init has already generated the world.
        yield return TestResult.Done;
    }
}


public class NavigationTest : Test
{
    public override IEnumerable<TestResult> Update(int testFrame)
    {
        InitHumans(1);

        var colonists = humanManager.colonyFaction.GetLivingHumans().ToList();

        // Shelves stand in a row along z = 220 with uneven spacing between x 220.5 and 233.5. The
        // colonist starts on one side at z 222 and is sent to z 218 on the other side.
        SpawnColonyFurniture("foodShelfCampfire", new Vector3(220.5f, 0, 220), true);
        SpawnColonyFurniture("foodShelfCampfire", new Vector3(221.5f, 0, 220), true);
        SpawnColonyFurniture("foodShelfCampfire", new Vector3(222.5f, 0, 220), true);
        SpawnColonyFurniture("foodShelfCampfire", new Vector3(223.5f, 0, 220), true);
        SpawnColonyFurniture("foodShelfCampfire", new Vector3(224.5f, 0, 220), true);
        SpawnColonyFurniture("foodShelfCampfire", new Vector3(226, 0, 220), true);
        SpawnColonyFurniture("foodShelfCampfire", new Vector3(227.9039f, 0, 220), true);
        SpawnColonyFurniture("foodShelfCampfire", new Vector3(229.5f, 0, 220), true);
        SpawnColonyFurniture("foodShelfCampfire", new Vector3(230.5f, 0, 220), true);
        SpawnColonyFurniture("foodShelfCampfire", new Vector3(231.5f, 0, 220), true);
        SpawnColonyFurniture("foodShelfCampfire", new Vector3(232.5f, 0, 220), true);
        SpawnColonyFurniture("foodShelfCampfire", new Vector3(233.5f, 0, 220), true);

        yield return TestResult.WaitFrame;

        var someGuy = colonists[0];


        someGuy.SetPosition(new Vector3(224.5f, 0, 222));

        Vector3 targetPos = new Vector3(229.5f, 0f, 218f);

        var waitTarget = new WorldTarget(targetPos);
        // WaitHere at a WorldTarget, with priority 100 and no restrictions.
        someGuy.SetCurrentTask(new InteractionInfo(Interaction.WaitHere, waitTarget, new List<InteractionRestriction>(), false, 100));

        worldScripts.GetComponent<TimeManager>().SetTimeState(TimeState.VeryFast, true, false);


        foreach (var waitResult in Wait(8f))
        {
            // Blocks the main thread for 100 ms on every yielded frame, slowing real time while
            // game time runs at VeryFast.
            System.Threading.Thread.Sleep(100);
            yield return waitResult;
        }

        // Distance between the colonist and the target after 8 game seconds.
        var achievedDist = Vector3.Distance(someGuy.GetPosition(), targetPos);

        yield return TestResult.Done;
    }
}

public class ResearchProductionTest : Test
{
    public override IEnumerable<TestResult> Update(int testFrame)
    {
        InitHumans(1);

        var colonists = humanManager.colonyFaction.GetLivingHumans().ToList();

        // Spawned unbuilt so that it still needs construction after the reload.
        var market = SpawnColonyFurniture("bookStand", new Vector3(228, 0, 220), false);

        for (int i = 0; i < 3; ++i) yield return TestResult.WaitFrame;

        var marketID = market.GetID();


        var someGuy = colonists[0];
        someGuy.SetPosition(new Vector3(224.5f, 0, 222));

        GameState.Instance.AddResource(Resource.Crystal, 10);

        var humanID = someGuy.GetID();

        // Sets farming as the current research before saving, so it is part of the save.
        ResearchManager.Instance.TrySetCurrentResearch("farming");

        for (int i = 0; i < 3; ++i) yield return TestResult.WaitFrame;


        worldScripts.GetComponent<SaveLoadController>().SaveTest();
        yield return TestResult.WaitFrame;


        worldScripts.GetComponent<SaveLoadController>().LoadTest();
        yield return TestResult.WaitFrame;

        while (SceneManager.GetActiveScene().name != "scene")
        {
            yield return TestResult.WaitFrame;
        }


        for (int i = 0; i < 3; ++i) yield return TestResult.WaitFrame;

        Init();

        var loadedHuman = humanManager.colonyFaction.GetLivingHumans().First(x => x.GetID() == humanID);
        // The bookStand is found again among constructable furniture by the ID read before saving.
        var loadedFurniture = FurnitureFactory.GetConstructableFurniture().First(x => x.GetID() == marketID);
        loadedHuman.SetCurrentTask(new InteractionInfo(Interaction.Construct, loadedFurniture.GetInteractable(), null, false, InteractionPanel.GetInteractionDefaultPriority(Interaction.Construct)));


        // Waits until construction finishes, then three more frames.
        while(!loadedFurniture.IsBuilt())
        {
            yield return TestResult.WaitFrame;
        }

        for (int i = 0; i < 3; ++i) yield return TestResult.WaitFrame;


        yield return TestResult.Done;
    }
}
