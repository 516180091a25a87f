// Drives the game as the start does: the start's scene builders, the stand-in engine, frames and
// the player's commands.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Play
{
    // A fresh engine with an empty data folder, then the main menu.
    public static void Start(string firstScene = "mainMenuBackground")
    {
        Engine.Reset();
        Engine.persistentDataPath = Directory.CreateTempSubdirectory("game-tests").FullName;
        Program.Start(firstScene);
    }

    public static void Do(params string[] commands)
    {
        foreach (string command in commands) Program.Command(command);
    }

    public static string Scene => SceneManager.GetActiveScene().name;

    // New game through the menus as a player clicks it, on the given difficulty.
    public static void NewGame(int difficulty = 1)
    {
        Start();
        Do("click Canvas/MainMenuCanvas/leftPanel/newGameButton",
            "click Canvas/worldSettingsPanel/difficultyButtonGroup/button" + difficulty,
            "click Canvas/continueButton", "click Canvas/continueButton", "wait 3");
    }

    // Places furniture next to the landing spot as the player does with the build menu.
    public static void Build(string furniture, int dx, int dz)
    {
        Vector3 spawn = World<WorldCreator>().spawnPoint;
        float x = Mathf.Floor(spawn.x) + dx + 0.5f, z = Mathf.Floor(spawn.z) + dz + 0.5f;
        Do("click Canvas/BuildMenuPanel/household", "call ClickHandler SetBuildingFurniture " + furniture, $"mouse {x} {z} left down", $"mouse {x} {z} left up");
    }

    // Runs game time at very fast speed in long frames, dismissing the messages that pause it.
    public static void PassGameSeconds(float seconds)
    {
        float step = Engine.step, end = Time.time + seconds;
        Engine.step = 1f;
        Do("click Canvas/timeControls/button3");
        for (int i = 0; i < 10000 && Time.time < end && GameState.Instance.gameMode != GameMode.GameOver; i++)
        {
            Engine.RunFrame();
            if (ModalManager.IsModal()) Do("click Canvas/messageBackground/MessagePanel/dismissButton");
        }
        Engine.step = step;
    }

    public static T World<T>() where T : Component => GameObject.FindWithTag("WorldScripts").GetComponent<T>();

    // The screen as the player reads it (the start's "screen" command).
    public static string Screen()
    {
        var screen = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(screen);
        try { Do("screen"); } finally { Console.SetOut(console); }
        return screen.ToString();
    }

    // The path of the first text on screen that starts with text under a path holding inside, as
    // `screen` prints it, for a command to point at it.
    public static string PathOf(string text, string inside = "")
    {
        string screen = Screen();
        return screen.Split('\n').Select(l => l.Split(": ", 2)).FirstOrDefault(p => p.Length == 2 && p[0].Contains(inside) && p[1].StartsWith(text))?[0]
            ?? throw new Xunit.Sdk.XunitException("no " + text + " under " + inside + " on screen:\n" + screen);
    }

    // Out of the editor, with debugging off again (a static flag that outlives the game).
    public static void LeaveEditor()
    {
        Engine.isEditor = false;
        if (IngameDebugger.IsDebuggingEnabled()) typeof(IngameDebugger).GetField("debuggingEnabled", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
    }

    // A piece put into the world at that point, placed and built, as a world piece or an event brings it.
    public static Furniture PutDown(string name, Vector3 at)
    {
        Furniture furniture = FurnitureFactory.GetFurniture(name);
        furniture.SetPosition(at);
        furniture.SetIsPlaced(true);
        furniture.SetIsBuilt(true);
        return furniture;
    }

    // Two built bonfires of the colony, lit beside it: they draw traders, migrants and raiders (a
    // raid needs two pieces of colony furniture close together to aim at).
    public static void LightBonfire()
    {
        HumanManager humans = World<HumanManager>();
        for (int i = 0; i < 2; i++)
        {
            Furniture bonfire = PutDown("bonfire", humans.colonyFaction.GetLivingHumans().First().GetPosition() + new Vector3(6f + 3f * i, 0f, 0f));
            bonfire.SetOwner(humans.colonyFaction);
            bonfire.GetModule<AttentionModule>().Interact(Interaction.LightBonfire, null);
        }
    }

    // A material's colour as the renderer would draw it (the stand-in keeps no getter).
    public static Color Colour(Material m, string name) => Private<System.Collections.Generic.Dictionary<string, Color>>(m, "colors")[name];

    // A field the code keeps to itself (a sound's last frame, the track, the arrow's target, ...).
    public static T Private<T>(object o, string field) => (T)o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
}
