// Drives the game as the start does: the start's scene builders, the stand-in engine, frames and
// the player's commands.
using System.IO;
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

    public static T World<T>() where T : Component => GameObject.FindWithTag("WorldScripts").GetComponent<T>();
}
