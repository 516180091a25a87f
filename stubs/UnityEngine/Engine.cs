// Stand-in for the Unity engine: the driver the start program runs (settings, frames, lifecycle
// messages, destroys, scene switches and prefab assets).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        // Settings.
        public static float step = 0.05f;
        public static string resourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
        public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "colony-data");
        public static string dataPath = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
        public static bool isEditor;
        public static string version = "1.0.0";
        public static bool quitRequested;

        // Scene objects and their components, in creation order (destroyed ones are dropped at the
        // end of each frame).
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        // The same components by their type, so that a lookup by type need not walk them all.
        private static readonly Dictionary<Type, List<Component>> byType = new Dictionary<Type, List<Component>>();
        internal static readonly List<Collider> colliders = new List<Collider>();
        private static readonly List<Component> updaters = new List<Component>();
        private static readonly List<Component> startQueue = new List<Component>();
        private static readonly List<Component> deferred = new List<Component>();
        private static readonly List<(Object obj, double due)> destroyQueue = new List<(Object, double)>();
        private static readonly List<string> sceneNames = new List<string>();
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static readonly Dictionary<string, Func<GameObject>> placeholders = new Dictionary<string, Func<GameObject>>();
        internal static readonly List<AsyncOperation> pendingLoads = new List<AsyncOperation>();
        internal static string activeScene = "";
        internal static string pendingScene;
        internal static Thread mainThread = Thread.CurrentThread;
        private static int deferDepth;
        private static int assetDepth;
        private static bool shutDown;

        internal static bool InAssetMode => assetDepth > 0;

        public static void RegisterScene(string name, Action build)
        {
            if (!scenes.ContainsKey(name)) sceneNames.Add(name);
            scenes[name] = build;
        }

        // Resources.Load<GameObject>(path) builds this (once) as a prefab asset.
        public static void RegisterPlaceholder(string path, Func<GameObject> build) { placeholders[path] = build; }

        // Everything created inside build is a prefab asset: outside the scene, no messages.
        public static GameObject CreateAsset(Func<GameObject> build)
        {
            assetDepth++;
            try
            {
                return build();
            }
            finally
            {
                assetDepth--;
            }
        }

        // One frame: input, Start, FixedUpdate, Update, coroutines, LateUpdate, destroys, scene
        // switch, time.
        public static void RunFrame()
        {
            mainThread = Thread.CurrentThread;
            Input.BeginFrame();
            RunStarts();
            // FixedUpdate runs exactly once per frame here. Unity runs it zero or more times per
            // frame to keep pace with its fixed timestep.
            RunPhase(m => m.FixedUpdate);
            RunPhase(m => m.Update);
            Coroutine.StepAll();
            RunPhase(m => m.LateUpdate);
            RunDestroys();
            if (pendingScene != null) SwitchScene();
            if (quitRequested) Shutdown();
            Time.Advance();
            Input.EndFrame();
            objects.RemoveAll(go => go.m_Destroyed);
            components.RemoveAll(c => c.m_Destroyed);
            foreach (List<Component> list in byType.Values) list.RemoveAll(c => c.m_Destroyed);
            colliders.RemoveAll(c => c.m_Destroyed);
            updaters.RemoveAll(c => c.m_Destroyed);
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++) RunFrame();
        }

        // Frames until s seconds of unscaled time have passed.
        public static void RunSeconds(float s) { RunFrames((int)Math.Ceiling(s / step - 1e-4)); }

        // Sends OnApplicationQuit, then destroys everything.
        public static void Quit()
        {
            RequestQuit();
            Shutdown();
        }

        // Destroys everything and clears scenes, placeholders, caches, time and input (for tests).
        public static void Reset()
        {
            mainThread = Thread.CurrentThread;
            deferDepth = 0;
            assetDepth = 0;
            foreach (GameObject go in objects.ToArray())
            {
                if (go.m_Transform.m_Parent is null) DestroyNow(go);
            }
            objects.Clear();
            components.Clear();
            byType.Clear();
            colliders.Clear();
            updaters.Clear();
            startQueue.Clear();
            deferred.Clear();
            destroyQueue.Clear();
            Coroutine.all.Clear();
            scenes.Clear();
            sceneNames.Clear();
            placeholders.Clear();
            pendingLoads.Clear();
            activeScene = "";
            pendingScene = null;
            quitRequested = false;
            shutDown = false;
            Resources.ClearCache();
            PlayerPrefs.ClearCache();
            Application.ClearHandlers();
            Screen.Reset();
            Time.Reset();
            Input.Reset();
        }

        // All live components of type T on active objects in the scene.
        internal static List<T> AllLive<T>()
        {
            var list = new List<T>();
            foreach (KeyValuePair<Type, List<Component>> entry in byType)
            {
                if (!typeof(T).IsAssignableFrom(entry.Key)) continue;
                foreach (Component c in entry.Value)
                {
                    if (!c.m_Destroyed && c.m_GameObject.activeInHierarchy) list.Add((T)(object)c);
                }
            }
            return list;
        }

        internal sealed class Messages
        {
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy, OnLevelWasLoaded, OnApplicationQuit;
            public int order;
        }

        private static readonly Dictionary<Type, Messages> messageCache = new Dictionary<Type, Messages>();

        // The message methods a component type declares (any access, any level of its hierarchy).
        internal static Messages MessagesOf(Type type)
        {
            if (!messageCache.TryGetValue(type, out Messages m))
            {
                m = new Messages();
                foreach (FieldInfo slot in typeof(Messages).GetFields())
                {
                    if (slot.FieldType == typeof(MethodInfo)) slot.SetValue(m, FindMessage(type, slot.Name));
                }
                var attribute = (DefaultExecutionOrder)Attribute.GetCustomAttribute(type, typeof(DefaultExecutionOrder), true);
                m.order = attribute?.order ?? 0;
                messageCache[type] = m;
            }
            return m;
        }

        private static MethodInfo FindMessage(Type type, string name)
        {
            Type[] args = name == "OnLevelWasLoaded" ? new[] { typeof(int) } : Type.EmptyTypes;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
            {
                MethodInfo method = t.GetMethod(name, flags, null, args, null);
                if (method != null) return method;
            }
            return null;
        }

        // Calls a message; an IEnumerator result runs as a coroutine; exceptions are logged and the
        // frame goes on.
        internal static void Call(Component c, MethodInfo method, object[] args = null)
        {
            if (method == null) return;
            try
            {
                object result = method.Invoke(c, BindingFlags.DoNotWrapExceptions, null, args, null);
                if (result is System.Collections.IEnumerator routine && c is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (Exception e)
            {
                LogException(e);
            }
        }

        internal static void LogException(Exception e)
        {
            Console.WriteLine("[Exception] " + e);
            Application.Raise(e.GetType().Name + ": " + e.Message, e.StackTrace ?? "", LogType.Exception);
        }

        internal static void Register(Component c)
        {
            components.Add(c);
            if (!byType.TryGetValue(c.GetType(), out List<Component> sameType)) byType[c.GetType()] = sameType = new List<Component>();
            sameType.Add(c);
            if (c is Collider collider) colliders.Add(collider);
            Messages m = c.m_Messages;
            if (m.Update == null && m.LateUpdate == null && m.FixedUpdate == null) return;
            int i = updaters.Count;
            while (i > 0 && updaters[i - 1].m_Messages.order > m.order) i--;
            updaters.Insert(i, c);
        }

        // Brings a component's messages in line with its state: Awake once when its object is
        // active, OnEnable/OnDisable as it turns on or off, Start queued for the next frame.
        internal static void Refresh(Component c)
        {
            GameObject go = c.m_GameObject;
            if (c.m_Destroyed || go.m_IsAsset) return;
            if (deferDepth > 0)
            {
                deferred.Add(c);
                return;
            }
            if (!c.m_Awoken && go.activeInHierarchy)
            {
                c.m_Awoken = true;
                Call(c, c.m_Messages.Awake);
            }
            bool active = go.activeInHierarchy;
            bool on = active && !c.m_Destroyed && c.IsEnabled;
            if (on && !c.m_On)
            {
                c.m_On = true;
                Call(c, c.m_Messages.OnEnable);
                if (!c.m_Started) startQueue.Add(c);
            }
            else if (!on && c.m_On)
            {
                c.m_On = false;
                Call(c, c.m_Messages.OnDisable);
            }
            if (!active && c is MonoBehaviour mb && mb.m_HasCoroutines) Coroutine.StopAll(mb);
        }

        private static void RunStarts()
        {
            while (startQueue.Count > 0)
            {
                Component[] batch = startQueue.OrderBy(c => c.m_Messages.order).ToArray();
                startQueue.Clear();
                foreach (Component c in batch)
                {
                    if (!c.m_On || c.m_Started) continue;
                    c.m_Started = true;
                    Call(c, c.m_Messages.Start);
                }
            }
        }

        private static void RunPhase(Func<Messages, MethodInfo> pick)
        {
            foreach (Component c in updaters.ToArray())
            {
                if (c.m_On && c.m_Started) Call(c, pick(c.m_Messages));
            }
        }

        internal static void ScheduleDestroy(Object obj, float t) { destroyQueue.Add((obj, Time.timeD + t)); }

        private static void RunDestroys()
        {
            while (true)
            {
                var due = destroyQueue.Where(d => d.due <= Time.timeD).ToList();
                if (due.Count == 0) return;
                destroyQueue.RemoveAll(d => d.due <= Time.timeD);
                foreach (var d in due) DestroyNow(d.obj);
            }
        }

        // OnDisable then OnDestroy for the object (a GameObject: its whole hierarchy), then it is
        // gone.
        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.m_Destroyed) return;
            if (obj is GameObject go)
            {
                var all = new List<GameObject>();
                Gather(go, all);
                var comps = all.SelectMany(g => g.m_Components).ToList();
                foreach (Component c in comps)
                {
                    if (!c.m_On) continue;
                    c.m_On = false;
                    Call(c, c.m_Messages.OnDisable);
                }
                foreach (Component c in comps)
                {
                    if (c.m_Awoken && !c.m_Destroyed) Call(c, c.m_Messages.OnDestroy);
                }
                go.m_Transform.m_Parent?.m_Children.Remove(go.m_Transform);
                foreach (GameObject g in all)
                {
                    g.m_Destroyed = true;
                    foreach (Component c in g.m_Components) c.m_Destroyed = true;
                }
            }
            else if (obj is Component c)
            {
                // Destroying a Transform is silently ignored here. Unity also refuses it, but logs
                // an error.
                if (c is Transform) return;
                if (c.m_On)
                {
                    c.m_On = false;
                    Call(c, c.m_Messages.OnDisable);
                }
                if (c.m_Awoken) Call(c, c.m_Messages.OnDestroy);
                c.m_Destroyed = true;
                c.m_GameObject.m_Components.Remove(c);
            }
            else
            {
                obj.m_Destroyed = true;
            }
        }

        private static void Gather(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (Transform child in go.m_Transform.m_Children) Gather(child.m_GameObject, all);
        }

        // Unloads the scene (all but DontDestroyOnLoad roots), builds the new one with its
        // messages held until it is complete, then sends OnLevelWasLoaded.
        private static void SwitchScene()
        {
            string name = pendingScene;
            pendingScene = null;
            // The current scene is unloaded, and activeScene takes the new name, even when no
            // scene of that name is registered. OnLevelWasLoaded then goes out with index -1. For
            // an unknown name, Unity logs the error and keeps the current scene.
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.m_Destroyed && go.m_Transform.m_Parent is null && !go.m_DontDestroy) DestroyNow(go);
            }
            activeScene = name;
            if (scenes.TryGetValue(name, out Action build))
            {
                deferDepth++;
                try
                {
                    build();
                }
                catch (Exception e)
                {
                    LogException(e);
                }
                finally
                {
                    deferDepth--;
                }
                Component[] held = deferred.OrderBy(c => c.m_Messages.order).ToArray();
                deferred.Clear();
                foreach (Component c in held) Refresh(c);
            }
            else
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
            }
            var args = new object[] { sceneNames.IndexOf(name) };
            foreach (Component c in components.ToArray())
            {
                if (!c.m_Destroyed && c.m_Awoken && c.m_GameObject.activeInHierarchy) Call(c, c.m_Messages.OnLevelWasLoaded, args);
            }
            foreach (AsyncOperation op in pendingLoads) op.isDone = true;
            pendingLoads.Clear();
        }

        internal static void RequestQuit()
        {
            if (quitRequested) return;
            quitRequested = true;
            foreach (Component c in components.ToArray())
            {
                if (!c.m_Destroyed && c.m_Awoken && c.m_GameObject.activeInHierarchy) Call(c, c.m_Messages.OnApplicationQuit);
            }
        }

        private static void Shutdown()
        {
            if (shutDown) return;
            shutDown = true;
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.m_Destroyed && go.m_Transform.m_Parent is null) DestroyNow(go);
            }
        }
    }
}
