/*
 * Drives the game through Play from a fresh start each time, clicking canvas paths and then
 * reading the scene name and static game state. It covers the new-game flow from the main menu,
 * through the world-settings and crew stages and the loading screen, into a world, plus reroll,
 * back navigation, the error screen, game over and quit. Every test begins with Play.Start or
 * Play.NewGame, so no test relies on another's state. KillAllColonists is shared by the two
 * game-over tests.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The main menu, the crew screen, the loading screen and a new world.
public class MenuTests
{
    /// <summary>
    /// Crew-panel path prefix; names are appended with no separator, so it keeps its trailing
    /// slash.
    /// </summary>
    private const string Crew = "Canvas/crewSelectPanel/";

    [Fact]
    public void NewGameOpensTheCrewScreen()
    {
        Play.Start();
        Play.Do("click Canvas/MainMenuCanvas/leftPanel/newGameButton");
        Assert.Equal("crewSelect", Play.Scene);
        Assert.True(GameState.Instance.creatingNewWorld);
    }

    [Fact]
    public void DifficultyIsChosenOnTheFirstCrewStage()
    {
        Play.Start();
        // newGameButton alone reaches the stage holding the difficulty group, and button2 must
        // store difficulty 2.
        Play.Do("click Canvas/MainMenuCanvas/leftPanel/newGameButton", "click Canvas/worldSettingsPanel/difficultyButtonGroup/button2");
        Assert.Equal(2, WorldSettings.createGameSettings.difficulty);
    }

    [Fact]
    public void RerollGivesTheSelectedColonistANewConfiguration()
    {
        Play.Start();
        // continueButton moves on to the crew stage, and portraitButtonGroup/button1 selects
        // colonist index 1, the one the reroll must change.
        Play.Do("click Canvas/MainMenuCanvas/leftPanel/newGameButton", "click Canvas/continueButton", "click " + Crew + "portraitButtonGroup/button1");
        // Snapshots from before the reroll: colonist 0 must be unchanged, colonist 1 must differ,
        // and the name label must show index 1's new name.
        string first = Describe(0), second = Describe(1);
        Play.Do("click " + Crew + "randomizeButton");
        Assert.Equal(first, Describe(0));
        Assert.NotEqual(second, Describe(1));
        Assert.Equal(CrewConfigManager.configurations[1].firstName + " " + CrewConfigManager.configurations[1].lastName, GameObject.Find(Crew + "nameText").GetComponent<UnityEngine.UI.Text>().text);
    }

    private static string Describe(int i)
    {
        HumanConfiguration c = CrewConfigManager.configurations[i];
        // Packs name, gender and the trait list into one string, so one Assert compares the whole
        // configuration.
        return c.firstName + c.lastName + c.gender + string.Join(",", c.traitSet.traits);
    }

    [Fact]
    public void BackLeavesTheCrewScreenStageByStage()
    {
        Play.Start();
        // The first back only returns to the world-settings stage, which is still the crewSelect
        // scene; a second back reaches the menu.
        Play.Do("click Canvas/MainMenuCanvas/leftPanel/newGameButton", "click Canvas/continueButton", "click Canvas/backButton");
        Assert.Equal("crewSelect", Play.Scene);
        Play.Do("click Canvas/backButton");
        Assert.Equal("mainMenuBackground", Play.Scene);
    }

    [Fact]
    public void TheLoadingScreenLeadsToANewWorldWithTwoColonists()
    {
        Play.Start();
        Play.Do("click Canvas/MainMenuCanvas/leftPanel/newGameButton", "click Canvas/continueButton", "click Canvas/continueButton");
        Assert.Equal("loadingScreen", Play.Scene);
        Play.Do("wait 3");
        Assert.Equal("scene", Play.Scene);
        HumanAI[] colonists = Play.World<HumanManager>().colonyFaction.GetLivingHumans().ToArray();
        Assert.Equal(2, colonists.Length);
        Vector3 spawn = Play.World<WorldCreator>().spawnPoint;
        // Every colonist must stand within 10 units of the world's spawn point.
        Assert.All(colonists, c => Assert.True(Vector3.Distance(c.GetPosition(), spawn) < 10));
    }

    [Fact]
    public void ColonistsWalkEatAndSleepAsTheDaysPass()
    {
        Play.NewGame();
        HumanAI[] colonists = Play.World<HumanManager>().colonyFaction.GetLivingHumans().ToArray();
        Vector3[] start = colonists.Select(c => c.GetPosition()).ToArray();
        Play.Build("appleBasket", 4, 4);
        int food = GameState.Instance.GetResource(Resource.FoodEdible);
        bool slept = false;
        // Steps 20 game seconds at a time, at most 100 times (2000 game seconds). It stops early
        // once someone has slept and edible food is below the count taken after the basket was
        // built.
        for (int i = 0; i < 100 && !(slept && GameState.Instance.GetResource(Resource.FoodEdible) < food); i++)
        {
            Play.PassGameSeconds(20);
            slept |= colonists.Any(c => c.asleep);
        }
        Assert.True(slept);
        Assert.True(GameState.Instance.GetResource(Resource.FoodEdible) < food);
        // Zip pairs each colonist with its starting position, and every one must have moved.
        Assert.All(colonists.Zip(start), c => Assert.NotEqual(c.Second, c.First.GetPosition()));
    }

    [Fact]
    public void AFailedWorldShowsTheErrorScreenWithItsWayBack()
    {
        Play.Start();
        ErrorScreen.ShowError("the world broke");
        // ShowError is called directly, and two frames let the scene switch before it is checked.
        Play.Do("frames 2");
        Assert.Equal("errorScreen", Play.Scene);
        Assert.Contains("the world broke", GameObject.Find("Canvas/errorText").GetComponent<UnityEngine.UI.InputField>().text);
        Play.Do("click Canvas/backToMainMenuButton");
        Assert.Equal("mainMenuBackground", Play.Scene);
    }

    static void KillAllColonists()
    {
        // The Survivor trait cancels a death once.
        while (Play.World<HumanManager>().colonyFaction.GetLivingHumans().Any())
        {
            // ToList takes a snapshot first, so the loop does not enumerate the living set while
            // the Die calls change it.
            foreach (HumanAI colonist in Play.World<HumanManager>().colonyFaction.GetLivingHumans().ToList()) colonist.Die();
        }
    }

    [Fact]
    public void TheLastDeathEndsTheGame()
    {
        Play.NewGame();
        KillAllColonists();
        Play.Do("frames 5");
        Assert.Equal(GameMode.GameOver, GameState.Instance.gameMode);
        Assert.True(GameObject.Find("GameOverCanvas").activeSelf);
    }

    [Fact]
    public void TheLastDeathEndsTheGameWhileNobodyIsSelected()
    {
        Play.NewGame();
        // The build menu leaves nobody selected.
        Play.Do("click Canvas/BuildMenuPanel/household", "frames 2");
        // Precondition: nobody is active before the deaths, so game over must not depend on a
        // selected colonist.
        Assert.Null(Play.World<HumanManager>().GetActiveHuman());
        KillAllColonists();
        Play.Do("frames 5");
        Assert.Equal(GameMode.GameOver, GameState.Instance.gameMode);
    }

    [Fact]
    public void QuitEndsTheProgram()
    {
        Play.Start();
        Play.Do("click Canvas/MainMenuCanvas/leftPanel/quitButton");
        Assert.True(Engine.quitRequested);
    }
}
