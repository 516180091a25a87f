// Stand-in for the Unity engine: Application, PlayerPrefs, Screen, ScreenCapture, QualitySettings
// and Cursor.
// Paths, version and the editor flag come from the Engine settings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        // Raised on the main thread only, as in Unity.
        public static event LogCallback logMessageReceived;

        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(Engine.persistentDataPath);
                return Engine.persistentDataPath;
            }
        }

        public static string dataPath => Engine.dataPath;

        public static bool isEditor => Engine.isEditor;

        /// <summary>
        /// Always true in this stub, while in Unity it turns false when the player window loses
        /// focus.
        /// </summary>
        public static bool isFocused => true;

        public static bool runInBackground { get; set; }

        /// <summary>
        /// Always English here, whatever the machine, while Unity reports the operating system's
        /// language.
        /// </summary>
        public static SystemLanguage systemLanguage => SystemLanguage.English;

        public static int targetFrameRate { get; set; } = -1;

        public static string version => Engine.version;

        /// <summary>
        /// Only prints the address to the console, while Unity opens it in the system's browser.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("OpenURL " + url); }

        // Sends OnApplicationQuit now; everything is destroyed at the end of the frame.
        public static void Quit() { Engine.RequestQuit(); }

        internal static void Raise(string condition, string stackTrace, LogType type)
        {
            if (Thread.CurrentThread != Engine.mainThread) return;
            try
            {
                logMessageReceived?.Invoke(condition, stackTrace, type);
            }
            catch (Exception e)
            {
                Console.WriteLine("[Exception] " + e);
            }
        }

        internal static void ClearHandlers() { logMessageReceived = null; }
    }

    public enum SystemLanguage
    {
        English,
        French,
        German,
        Portuguese,
        Spanish,
        Unknown
    }

    // Kept in playerprefs.json in the persistent data folder, written on every change.
    public static class PlayerPrefs
    {
        private sealed class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals };
        private static Store store;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        private static Store Data => store ??= File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath), options) : new Store();

        public static int GetInt(string key, int defaultValue = 0) => Data.ints.TryGetValue(key, out int v) ? v : defaultValue;

        public static float GetFloat(string key, float defaultValue = 0f) => Data.floats.TryGetValue(key, out float v) ? v : defaultValue;

        public static string GetString(string key, string defaultValue = "") => Data.strings.TryGetValue(key, out string v) ? v : defaultValue;

        public static bool HasKey(string key) => Data.ints.ContainsKey(key) || Data.floats.ContainsKey(key) || Data.strings.ContainsKey(key);

        public static void SetInt(string key, int value) { Set(key, s => s.ints[key] = value); }

        public static void SetFloat(string key, float value) { Set(key, s => s.floats[key] = value); }

        public static void SetString(string key, string value) { Set(key, s => s.strings[key] = value); }

        public static void DeleteAll()
        {
            store = new Store();
            Save();
        }

        // A key holds one type of value at a time.
        private static void Set(string key, Action<Store> set)
        {
            Data.ints.Remove(key);
            Data.floats.Remove(key);
            Data.strings.Remove(key);
            set(Data);
            Save();
        }

        private static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(store, options)); }

        internal static void ClearCache() { store = null; }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public enum FullScreenMode
    {
        ExclusiveFullScreen,
        FullScreenWindow,
        MaximizedWindow,
        Windowed
    }

    // A 1920x1080 display.
    public static class Screen
    {
        public static int width { get; private set; } = 1920;

        public static int height { get; private set; } = 1080;

        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080 };

        /// <summary>
        /// A fixed list of three sizes, while Unity lists the modes the monitor supports.
        /// </summary>
        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720 },
            new Resolution { width = 1600, height = 900 },
            new Resolution { width = 1920, height = 1080 }
        };

        /// <summary>
        /// The fullscreen argument is ignored here, while Unity also switches full-screen mode with
        /// it.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }

        internal static void Reset() { SetResolution(1920, 1080, true); }
    }

    public static class ScreenCapture
    {
        // Nothing is drawn, so the picture is a blank PNG of the screen's size.
        public static void CaptureScreenshot(string filename)
        {
            File.WriteAllBytes(filename, new Texture2D(Screen.width, Screen.height).EncodeToPNG());
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;

        // Nothing is drawn, so the level changes nothing.
        public static void SetQualityLevel(int index)
        {
        }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }
}
