// Saving and loading a game as a player does it: quick save and load, autosave, named
// slots from the menu, the test slot, and the refusals.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit builds a new instance per test, so Dispose runs after every test: it puts back
/// Engine.step, which the autosave test speeds up, and calls NextRun.Forget.
/// </summary>
public class SaveLoadTests : IDisposable
{
    const string Menu = "Canvas/MainMenuCanvas/leftPanel/";
    /// <summary>
    /// Captured at construction, so Dispose restores the value the test found.
    /// </summary>
    readonly float step = Engine.step;

    public void Dispose()
    {
        Engine.step = step;
        NextRun.Forget();
    }

    /// <summary>
    /// Saves are grouped per game version under persistentDataPath/saves; for example, "quick" maps
    /// to saves/&lt;version&gt;/quick.sav.
    /// </summary>
    static string SaveFile(string name) => Path.Combine(Engine.persistentDataPath, "saves", Application.version, name + ".sav");

    // Escape closes the open panels first (the selected colonist's), then opens the menu.
    static void OpenMenu()
    {
        // At most three Cancel presses, stopping as soon as the menu canvas exists, so a menu that
        // is already open is not toggled shut.
        for (int i = 0; i < 3 && GameObject.Find("Canvas/MainMenuCanvas") == null; i++) Play.Do("key Cancel");
    }

    // The world as a save holds it: seed, resources, colonists and placed furniture.
    static string World()
    {
        // Prints only x and z, rounded to one decimal, so height and small float drift never
        // separate equal worlds; (3.46, 0, 7.01) prints as (3.5 7.0).
        static string At(Vector3 p) => $"({p.x:0.0} {p.z:0.0})";
        GameObject w = GameObject.FindWithTag("WorldScripts");
        var lines = new List<string> { "seed " + w.GetComponent<WorldCreator>().seed };
        lines.Add(string.Join(" ", Enum.GetValues<Resource>().Select(r => GameState.Instance.GetResource(r))));
        // Humans are sorted by ID and furniture lines are sorted as text, so manager list order
        // cannot make equal worlds compare unequal.
        lines.AddRange(w.GetComponent<HumanManager>().GetHumans().OrderBy(h => h.GetID()).Select(h => h.GetID() + " " + h.GetFullName() + " " + At(h.GetPosition())));
        lines.AddRange(FurnitureFactory.GetFurnitures().Where(f => f.IsPlaced()).Select(f => f.furnitureName + " " + At(f.GetPosition())).OrderBy(x => x));
        return string.Join("\n", lines);
    }

    // A save file's heading (version, time, active mods), as the save list reads it.
    static void WriteSaveHeading(string name, params string[] mods)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(SaveFile(name)));
        using FileStream file = File.Create(SaveFile(name));
        var bf = SaveLoadController.InitBinaryFormatter();
        bf.Serialize(file, Application.version);
        bf.Serialize(file, DateTime.Now);
        bf.Serialize(file, new HashSet<string>(mods));
    }

    // Saved in one game, loaded in another one of a later run: the loaded world is the saved one.
    [Fact]
    public void QuickLoadGivesTheQuickSavedWorld()
    {
        // The returned value is handed to the second NewGame so that it starts a later run.
        string data = NextRun.NewGame();
        // Space pauses the game and the one-second wait lets the pause take hold, so nothing moves
        // between the snapshot and the save.
        Play.Do("key Space", "wait 1");
        string saved = World();
        Play.Do("key QuickSave");
        Assert.True(File.Exists(SaveFile("quick")));

        NextRun.NewGame(data);
        // Precondition: the fresh world differs from the saved one, so the equality after
        // QuickLoad can only come from the load.
        Assert.NotEqual(saved, World());
        Play.Do("key QuickLoad");
        // WaitForGame returns once a game runs again; creatingNewWorld being false shows the world
        // was loaded, not generated.
        NextRun.WaitForGame();
        Assert.False(GameState.Instance.creatingNewWorld);
        Assert.Equal(saved, World());
    }

    [Fact]
    public void AutosaveFillsTheOldestSlotEvery900Seconds()
    {
        NextRun.NewGame();
        Play.Do("key Space", "wait 1");
        // Ten-second frames make 910 seconds take 91 frames. 910 is just past the 900-second
        // interval, so exactly one autosave exists after the first wait and a second after the
        // next.
        Engine.step = 10f;
        Play.Do("wait 910");
        Assert.True(File.Exists(SaveFile("Autosave 1")));
        Assert.False(File.Exists(SaveFile("Autosave 2")));
        Play.Do("wait 910");
        Assert.True(File.Exists(SaveFile("Autosave 2")));
    }

    [Fact]
    public void NamedSaveIsListedAndLoaded()
    {
        NextRun.NewGame();
        OpenMenu();
        // The name is set before the save click; the panel closing afterward shows the save was
        // accepted.
        Play.Do("click " + Menu + "saveButton", "set " + Menu + "savePanel/newSaveRow/newSaveNameInput my colony", "click " + Menu + "savePanel/newSaveRow/newSaveButton");
        Assert.True(File.Exists(SaveFile("my colony")));
        Assert.Null(GameObject.Find(Menu + "savePanel"));

        // Quit takes the game back to the main menu, where the load button lists the saves.
        Play.Do("click " + Menu + "quitButton", "click " + Menu + "loadButton");
        Assert.Equal("mainMenuBackground", Play.Scene);
        var row = GameObject.Find(Menu + "savePanel/saveList/saveRowTemplate(Clone)").GetComponent<SaveDetailPanel>();
        Assert.Equal("my colony", row.nameText.text);
        Assert.False(row.errorText.gameObject.activeSelf);
        Play.Do("click " + Menu + "savePanel/saveList/saveRowTemplate(Clone)/rightButton");
        NextRun.WaitForGame();
        Assert.Equal(2, GameObject.FindWithTag("WorldScripts").GetComponent<HumanManager>().colonyFaction.GetLivingHumans().Count());
    }

    [Fact]
    public void SaveNameMustNotBeEmpty()
    {
        NextRun.NewGame();
        OpenMenu();
        Play.Do("click " + Menu + "saveButton", "click " + Menu + "savePanel/newSaveRow/newSaveButton");
        Assert.Equal("Enter a name", GameObject.Find(Menu + "savePanel/saveErrorText").GetComponent<UnityEngine.UI.Text>().text);
        // A refused save writes nothing, not even this version's save folder.
        Assert.False(Directory.Exists(Path.GetDirectoryName(SaveFile("x"))));
    }

    // The test slot belongs to the scripted test runner, which calls these two methods.
    [Fact]
    public void TestSlotSavesAndLoads()
    {
        NextRun.NewGame();
        Play.Do("call WorldScripts SaveTest");
        Assert.True(File.Exists(SaveFile("test")));
        Play.Do("call WorldScripts LoadTest");
        // LoadTest passes through the loading screen before the game is back.
        Assert.Equal("loadingScreen", Play.Scene);
        NextRun.WaitForGame();
        Assert.False(GameState.Instance.creatingNewWorld);
    }

    [Fact]
    public void SaveMadeWithOtherModsIsListedWithAWarning()
    {
        NextRun.Start();
        // The heading is written before the load list opens, so the list reads it; the warning
        // joins the mod names with commas in the order given here.
        WriteSaveHeading("modded", "Some Mod", "Other Mod");
        Play.Do("click " + Menu + "loadButton");
        var row = GameObject.Find(Menu + "savePanel/saveList/saveRowTemplate(Clone)").GetComponent<SaveDetailPanel>();
        Assert.True(row.errorText.gameObject.activeSelf);
        Assert.Equal("Mods may not work with this version. Some Mod, Other Mod", row.errorText.text);
    }

    [Fact]
    public void MissingSaveIsRefused()
    {
        NextRun.Start();
        WriteSaveHeading("gone");
        Play.Do("click " + Menu + "loadButton");
        // Deleted after the list was built and before the click, so the row is there while its
        // file is gone.
        File.Delete(SaveFile("gone"));
        Play.Do("click " + Menu + "savePanel/saveList/saveRowTemplate(Clone)/rightButton");
        Assert.Equal("Unable to find save file: gone", GameObject.Find(Menu + "savePanel/saveErrorText").GetComponent<UnityEngine.UI.Text>().text);
        Assert.Equal("mainMenuBackground", Play.Scene);
    }

    [Fact]
    public void SaveOfAnIncompatibleVersionIsNotLoaded()
    {
        NextRun.NewGame();
        Play.Do("key QuickSave");
        byte[] bytes = File.ReadAllBytes(SaveFile("quick"));
        byte[] version = Encoding.UTF8.GetBytes(Application.version);
        // Finds the first UTF-8 occurrence of the running version in the file and writes "0.9.9"
        // over the bytes there.
        int at = bytes.AsSpan().IndexOf(version);
        Encoding.UTF8.GetBytes("0.9.9").CopyTo(bytes, at);
        File.WriteAllBytes(SaveFile("quick"), bytes);

        // Loading the altered file must end on the main menu rather than in a game.
        Play.Do("key QuickLoad", "wait 3");
        Assert.Equal("mainMenuBackground", Play.Scene);
    }
}
