// The tools opened as the start opens them (--scene NAME, --tests) and
// used through the player's commands.
#pragma warning disable SYSLIB0050 // the exporter's file is read as the game reads it, with BinaryFormatter surrogates
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test opens a tool scene with Play.Start(name) or NextRun. The constructor and Dispose reset
/// the static state these tools change: Engine.step, Engine.dataPath, the test-runner flag, god
/// mode and NextRun.
/// </summary>
public class ToolTests : IDisposable
{
    const string God = "Canvas/";
    readonly float step = Engine.step;

    // The tools write into the project's Resources (Application.dataPath/Resources), here the one
    // the game reads beside the build; a tool starts as a new run, with a fresh game state.
    public ToolTests()
    {
        Engine.dataPath = Path.GetDirectoryName(Engine.resourcesPath);
        // Setting the game state to null drops any state left over from the previous test.
        GameState.SetGameState(null);
    }

    public void Dispose()
    {
        Engine.step = step;
        Engine.dataPath = Path.GetDirectoryName(Engine.resourcesPath);
        MainMenuScene.runTests = false;
        // God mode stays on for the process once its scene woke (a static flag).
        typeof(GodMode).GetProperty("GodModeActive").SetValue(null, false);
        NextRun.Forget();
    }

    /// <summary>
    /// Presses a button-list entry through a method call; Pick("foliageSelectPanel", 7) calls
    /// SetIsPressed 7 True True on Canvas/foliageSelectPanel/buttons.
    /// </summary>
    static void Pick(string list, int entry) => Play.Do($"call {God}{list}/buttons SetIsPressed {entry} True True");

    /// <summary>
    /// Counts only placed furniture, so furniture objects that exist but are not placed are
    /// ignored.
    /// </summary>
    static int Count(string name) => FurnitureFactory.GetFurnitures().Count(f => f.furnitureName == name && f.IsPlaced());

    /// <summary>
    /// Counts the entries with that name in a Serializable snapshot of the world's FoliageManager.
    /// </summary>
    static int Foliage(string name) => new FoliageManager.Serializable(Play.World<FoliageManager>()).data.Count(f => f.foliageName == name);

    [Fact]
    public void GodModeSavesAPieceAndLoadsItBack()
    {
        // The piece file is deleted in finally, so a failing test leaves no piece behind in the
        // game's resources.
        string file = Path.Combine(Engine.resourcesPath, "worldPieces", "toolTestPiece.bytes");
        try
        {
            Play.Start("godMode");
            Play.Do("click Canvas/furnitureToggle");
            Pick("furnitureSelectPanel", 1);
            // Two clicks at (3.5, 3.5); after reloading, exactly one placed tree_01 must stand at
            // that spot.
            Play.Do("mouse 3.5 3.5 left click", "mouse 3.5 3.5 left click", "click Canvas/furnitureToggle", "click Canvas/foliageToggle");
            Pick("foliageSelectPanel", 7);
            // After reloading, the assertions expect two bushes from the drag, a collision box at
            // grid point (10, 0, 10), and DeepForest at biome cell [31, 31].
            Play.Do("mouse 5.5 5.5 left down", "mouse 6.5 5.5", "mouse 6.5 5.5 left up", "click Canvas/foliageToggle", "click Canvas/collisionBoxToggle",
                "mouse 10.5 10.5 left click", "click Canvas/collisionBoxToggle", "click Canvas/biomeToggle", "set Canvas/biomeDropdown 1",
                "mouse 0.5 0.5 left click", "set Canvas/worldPieceNameInput toolTestPiece", "click Canvas/saveWorldPieceButton");
            Assert.True(File.Exists(file));

            // A second Start opens an empty god-mode world, confirmed by the zero tree count, so
            // everything afterward comes from the saved piece.
            Play.Start("godMode");
            Assert.Equal(0, Count("tree_01"));
            Play.Do("set Canvas/worldPieceNameInput toolTestPiece", "click Canvas/loadWorldPieceButton");
            Furniture tree = FurnitureFactory.GetFurnitures().Single(f => f.furnitureName == "tree_01" && f.IsPlaced());
            Assert.Equal(new Vector3(3.5f, 0f, 3.5f), tree.GetPosition());
            Assert.Equal(2, Foliage("bush"));
            Assert.Equal(Biome.DeepForest, GameObject.Find("Canvas").GetComponent<GodMode>().biomes[31, 31]);
            // LoadWorldPiece reads the file directly, which checks the stored collision boxes
            // independently of the scene.
            Assert.Equal(new[] { new GridPoint(10, 0, 10) }, SaveLoadWorldPieceController.LoadWorldPiece("toolTestPiece").collisionBoxes);
        }
        finally
        {
            File.Delete(file);
        }
    }

    // The pieces the world generator picks from, by biome.
    [Fact]
    public void TheWorldPiecesAreThere()
    {
        Assert.NotEmpty(WorldCreator.grasslandPieceNames);
        Assert.NotEmpty(WorldCreator.forestBorderPieceNames);
        Assert.NotEmpty(WorldCreator.deepForestPieceNames);
        WorldPiece camp = SaveLoadWorldPieceController.LoadWorldPiece("grasslandGoblinCamp");
        // enemyCount is read from the WorldPieceLoaded wrapper built around the raw piece.
        Assert.Equal(3, new WorldPieceLoaded(camp).enemyCount);
        WorldPiece forest = SaveLoadWorldPieceController.LoadWorldPiece("deepForest0");
        Assert.Contains(forest.furniture, f => f.furnitureName == "ironOre");
        // Cast flattens the multi-dimensional biome array, so every cell is checked.
        Assert.All(forest.biomes.Cast<Biome>(), b => Assert.Equal(Biome.DeepForest, b));
    }

    [Fact]
    public void GodModeSnapshotsTheWholeWorld()
    {
        // Save writes the whole world to this file in the resources folder, and finally removes
        // it.
        string file = Path.Combine(Engine.resourcesPath, "rimsimWorld.bytes");
        try
        {
            Play.Start("godMode");
            Play.Do("click Canvas/furnitureToggle");
            Pick("furnitureSelectPanel", 19);
            Play.Do("mouse 8.5 2.5 left click", "click Canvas/furnitureToggle", "click Canvas/foliageToggle");
            Pick("foliageSelectPanel", 1);
            Play.Do("mouse 1.5 1.5 left click", "call WorldScripts Save");
            Assert.True(File.Exists(file));

            Play.Start("godMode");
            // Load takes the file name without its extension.
            Play.Do("call WorldScripts Load rimsimWorld");
            Assert.Equal(1, Count("rock_01"));
            Assert.Equal(1, Foliage("grass"));
        }
        finally
        {
            File.Delete(file);
        }
    }

    // --tests: the runner loads a test world per test and prints each test it finishes.
    [Fact]
    public void TheTestRunnerRunsATestToItsEnd()
    {
        // runTests makes the main menu start the test runner; Dispose turns it off again.
        MainMenuScene.runTests = true;
        // Fixed 1/60-second frames, so the 600-frame cap below is ten game seconds.
        Engine.step = 1f / 60f;
        TextWriter console = Console.Out;
        var output = new StringWriter();
        // The runner reports its progress on the console, so output is captured; finally restores
        // the original writer even if a frame throws.
        Console.SetOut(output);
        try
        {
            Play.Start();
            // Runs frames directly until "RawFoodTest done" appears or 600 frames pass; the
            // asserts then also require that test 1 has started.
            for (int i = 0; i < 600 && !output.ToString().Contains("RawFoodTest done"); i++) Engine.RunFrame();
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Contains("Starting test no. 0", output.ToString());
        Assert.Contains("RawFoodTest done", output.ToString());
        Assert.Contains("Starting test no. 1", output.ToString());
    }

    [Fact]
    public void TheFurnitureEditorExportsAMovedMarker()
    {
        Play.Start("furnitureEditor");
        var panel = GameObject.Find("Canvas/FurnitureEditorPanel").GetComponent<FurnitureEditorPanel>();
        // Selects bookStand by its dropdown index, adds a marker, drags it two units along x,
        // rotates it once mid-drag, then opens the JSON view.
        Play.Do("set Canvas/FurnitureEditorPanel/furnitureSelectionDropdown " + panel.furnitureSelectionDropdown.options.FindIndex(o => o.text == "bookStand"),
            "click Canvas/FurnitureEditorPanel/loadFurnitureButton", "click Canvas/FurnitureEditorPanel/addInteractionMarkerButton",
            "mouse 0.5 8.5 left down", "mouse 2.5 8.5", "key RotateRight", "mouse 2.5 8.5 left up", "click Canvas/FurnitureEditorPanel/showJsonButton");
        string json = panel.jsonPanel.inputField.text;
        // Compares the raw JSON text, so the exporter's spacing and number formatting must match
        // exactly.
        Assert.Contains("\"interactionTransforms\": [{\"pos\":[2.0,0.0,-2.0],\"rot\":15.0", json);
        Assert.Contains("\"boxes\": [{\"center\":", json);
    }

    [Fact]
    public void ThePhotoStudioWritesThePhoto()
    {
        Play.Start("photoStudio");
        Play.Do("set Canvas/PhotoStudioPanel/nameInput wilhelm", "click Canvas/PhotoStudioPanel/shootPhotoButton");
        byte[] png = File.ReadAllBytes(Path.Combine(Engine.persistentDataPath, "photos", "wilhelm.png"));
        // The first four bytes must match the start of the PNG signature: 0x89 followed by "PNG".
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
    }

    // A translator's language beside the game folder: the main menu's dashboard reports it.
    [Fact]
    public void TheTranslatorsDashboardReportsTheCustomLanguage()
    {
        // A temporary folder acts as the game folder; dataPath is later set to its Data subfolder,
        // so the localization folder sits beside it.
        string game = Directory.CreateTempSubdirectory("game-tests").FullName;
        string folder = Path.Combine(game, "localization");
        Directory.CreateDirectory(folder);
        // Every bundled localization file is copied, so the custom language is measured against
        // the full set of texts.
        foreach (string file in Directory.GetFiles(Path.Combine(Engine.resourcesPath, "localization"))) File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        // custom.txt lists the game version and, after "language id:", the language id pirate.
        File.WriteAllLines(Path.Combine(folder, "custom.txt"), new[] { "custom translation", Application.version, "language id:", "pirate" });
        JObject texts = JObject.Parse(File.ReadAllText(Path.Combine(folder, "uiGeneral.json")));
        // Only newGame gets a pirate text, so the dashboard must report translations as missing.
        texts["newGame"]["pirate"] = "New voyage";
        File.WriteAllText(Path.Combine(folder, "uiGeneral.json"), texts.ToString());
        Engine.dataPath = Path.Combine(game, "Data");
        NextRun.Start();
        var dashboard = GameObject.Find("Canvas/TranslatorsDashboard").GetComponent<TranslatorsDashboard>();
        Assert.Contains("pirate: ", dashboard.progressText.text);
        Assert.Equal("Infos about missing translations for pirate", dashboard.missingTranslationsTitle.text);
        // The pattern requires a count and a file name on the first line, then one example key on
        // the second.
        Assert.Matches(@"^\d+ translations missing in \w+\.json\nExample missing translation: '\w+'$", dashboard.missingTranslationsDesc.text);
        Assert.Equal("No errors!", dashboard.errorText.text);
    }

    [Fact]
    public void TheCinematicCameraTakesOverFromTheGameCamera()
    {
        Play.Start("cinematicCamera");
        // switchCamera toggles: the first press hides the game canvas and shows the cinematic one,
        // and the second brings the game canvas back.
        Play.Do("key switchCamera");
        Assert.Equal("CinematicCamera", Camera.main.name);
        Assert.Null(GameObject.Find("Canvas"));
        Assert.Equal("Camera speed: 4", GameObject.Find("CinematicCanvas/camSpeedText").GetComponent<Text>().text);
        Play.Do("key switchCamera");
        Assert.NotNull(GameObject.Find("Canvas"));
        Assert.NotEqual("CinematicCamera", Camera.main.name);
    }

    [Fact]
    public void TheReflectionBakerWritesTheFirstCubemap()
    {
        // A temporary dataPath makes the baker write into a disposable Resources folder; Dispose
        // restores the path.
        Engine.dataPath = Directory.CreateTempSubdirectory("game-tests").FullName;
        Play.Start("reflectionBaker");
        Play.Do("wait 3");
        Assert.True(File.Exists(Path.Combine(Engine.dataPath, "Resources", "reflectionBaked", "Spring_Dawn_Sunny.png")));
    }

    [Fact]
    public void TheSkeletonExporterWritesTheRestPose()
    {
        Engine.dataPath = Directory.CreateTempSubdirectory("game-tests").FullName;
        // The Characters folder is created before the exporter starts, and the exported pose file
        // is then read from it.
        Directory.CreateDirectory(Path.Combine(Engine.dataPath, "Resources", "Characters"));
        Play.Start("skeletonExporter");
        using FileStream file = File.OpenRead(Path.Combine(Engine.dataPath, "Resources", "Characters", "skeletonTransform_Wilhelm1.bytes"));
        var surrogates = new SurrogateSelector();
        // Surrogates for Vector3 and Quaternion are registered, so their values in the file are
        // read back through those surrogate classes.
        surrogates.AddSurrogate(typeof(Vector3), new StreamingContext(StreamingContextStates.All), new Vector3SerializationSurrogate());
        surrogates.AddSurrogate(typeof(Quaternion), new StreamingContext(StreamingContextStates.All), new QuaternionSerializationSurrogate());
        var pose = (SkeletonTransform)new BinaryFormatter { SurrogateSelector = surrogates }.Deserialize(file);
        Assert.Contains("head", pose.positions.Keys);
    }

    [Fact]
    public void TheRoofPrototypeBuildsAHippedRoofWithRidges()
    {
        Play.Start("roofPrototype");
        GameObject roof = GameObject.Find("proceduralRoof");
        // Enumerating a Transform yields only its direct children, so only immediate roofRidge
        // children are counted.
        Assert.Equal(18, roof.transform.Cast<Transform>().Count(t => t.name == "roofRidge"));
        Assert.True(roof.GetComponent<MeshFilter>().mesh.vertexCount > 0);
    }
}
