// The start program: plays the engine's player. It registers the scene builders, loads the main
// menu and then runs the player's commands, one a line, from standard input or a script file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    // Registers every scene builder and loads the first scene (the tests start the same way).
    public static void Start(string firstScene = "mainMenuBackground")
    {
        Placeholders.Register();
        Engine.RegisterScene("mainMenuBackground", MainMenuScene.Build);
        Engine.RegisterScene("crewSelect", CrewSelectScene.Build);
        Engine.RegisterScene("loadingScreen", SmallScenes.LoadingScreen);
        Engine.RegisterScene("scene", GameScene.Build);
        Engine.RegisterScene("errorScreen", SmallScenes.ErrorScreen);
        Engine.RegisterScene("skeletonExporter", ToolScenes.SkeletonExporter);
        Engine.RegisterScene("godMode", ToolScenes.GodMode);
        Engine.RegisterScene("furnitureEditor", ToolScenes.FurnitureEditor);
        Engine.RegisterScene("photoStudio", ToolScenes.PhotoStudio);
        Engine.RegisterScene("cinematicCamera", ToolScenes.CinematicCamera);
        Engine.RegisterScene("reflectionBaker", ToolScenes.ReflectionBaker);
        Engine.RegisterScene("roofPrototype", ToolScenes.RoofPrototype);
        // The scene switches at the end of the first frame; Start runs in the second.
        SceneManager.LoadScene(firstScene);
        Engine.RunFrames(2);
    }

    private static int Main(string[] args)
    {
        // The mod menu starts explorer.exe to show the mod folder; the stand-in sits beside the start.
        Environment.SetEnvironmentVariable("PATH", Path.Combine(AppContext.BaseDirectory, "Explorer") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        TextReader input = Console.In;
        string firstScene = "mainMenuBackground";
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--script": input = File.OpenText(args[++i]); break;
                case "--data": Engine.persistentDataPath = Path.GetFullPath(args[++i]); break;
                case "--editor": Engine.isEditor = true; break;
                // The test runner's hyperspeed (30x) needs frames under 0.8 game seconds, as at 60 fps.
                case "--tests": MainMenuScene.runTests = true; Engine.step = 1f / 60f; break;
                case "--scene": firstScene = args[++i]; break;
                default: Console.Error.WriteLine("usage: Host [--script FILE] [--data DIR] [--editor] [--tests] [--scene TOOLSCENE]"); return 2;
            }
        }
        Start(firstScene);
        // The test runner plays unattended until it quits the program.
        while (MainMenuScene.runTests && !Engine.quitRequested) Engine.RunFrame();

        int failed = 0;
        string line;
        while (!Engine.quitRequested && (line = input.ReadLine()) != null)
        {
            line = line.Trim();
            if (line == "" || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            if (line == "quit") break;
            try
            {
                Command(line);
            }
            catch (Exception e)
            {
                failed++;
                // A wrong command gets its message; an exception from the game its stack too.
                Exception inner = e is TargetInvocationException t ? t.InnerException : e;
                Console.WriteLine("[host] " + line + ": " + (inner is ArgumentException || inner is FormatException ? inner.Message : inner.ToString()));
            }
        }
        Engine.Quit();
        return failed == 0 ? 0 : 1;
    }

    // One player command, as typed: words split at spaces, a name that holds spaces "in quotes".
    public static void Command(string line) => Run(line.Split('"').SelectMany((part, i) => i % 2 == 1 ? new[] { part } : part.Split(' ', StringSplitOptions.RemoveEmptyEntries)).ToArray());

    private static void Run(string[] w)
    {
        string rest = w.Length > 2 ? string.Join(" ", w.Skip(2)) : "";
        switch (w[0])
        {
            case "wait": Engine.RunSeconds(Number(w[1])); return;
            case "frames": Engine.RunFrames(int.Parse(w[1])); return;
            case "key":
                if (IsKey(w[1], out KeyCode key)) Input.PressKey(key);
                else Input.PressButton(w[1]);
                break;
            case "hold":
            case "release":
                if (IsKey(w[1], out key)) Input.HoldKey(key, w[0] == "hold");
                else Input.HoldButton(w[1], w[0] == "hold");
                break;
            case "axis": Input.HoldAxis(w[1], Number(w[2])); break;
            case "click": Click(Find(w[1])); break;
            case "set": Set(Find(w[1]), rest); break;
            case "call": Call(Find(w[1]), w[2], w.Skip(3).ToArray()); break;
            case "mouse": Mouse(w); break;
            case "hover": Input.PointAt(Find(w[1])); break;
            case "screen": Walk((go, path, depth) => { foreach (Text t in go.GetComponents<Text>()) if (t.enabled && t.text != "") Console.WriteLine((path.Contains(' ') ? '"' + path + '"' : path) + ": " + t.text.Replace("\n", " | ")); }); return;
            case "tree": Walk((go, path, depth) => Console.WriteLine(new string(' ', 2 * depth) + path.Substring(path.LastIndexOf('/') + 1) + " [" + string.Join(", ", go.GetComponents<Component>().Where(c => !(c is Transform)).Select(c => c.GetType().Name)) + "]")); return;
            default: throw new ArgumentException("unknown command");
        }
        // Two frames: the action, then the Start of anything it opened (a scene switches at the end
        // of a frame and its objects start in the next).
        Engine.RunFrames(2);
    }

    private static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    private static bool IsKey(string name, out KeyCode key) => Enum.TryParse(name, out key) && Enum.IsDefined(key) && !char.IsDigit(name[0]);

    // An active object by its path from a scene root ("Canvas/panel/button"); a step "name#n" is
    // the n-th active object of that name among its siblings, as `screen` and `tree` show it.
    private static GameObject Find(string path)
    {
        Transform match = null;
        IEnumerable<Transform> siblings = Wiring.SceneObjects().Where(g => g.transform.parent == null).Select(g => g.transform);
        foreach (string step in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] nameAndIndex = step.Split('#');
            int n = nameAndIndex.Length > 1 ? int.Parse(nameAndIndex[1]) : 1;
            match = siblings.Where(t => t.gameObject.activeSelf && t.name == nameAndIndex[0]).Skip(n - 1).FirstOrDefault()
                ?? throw new ArgumentException("no active object " + path);
            siblings = match.Cast<Transform>();
        }
        return match.gameObject;
    }

    // A click: a button fires if interactable, a toggle flips, pointer handlers get down and up.
    // What handles no click itself is clicked with the mouse resting on it: the game's panels find it
    // by a raycast of the UI under the pointer.
    private static void Click(GameObject go)
    {
        if (go.GetComponent<Button>() == null && go.GetComponent<Toggle>() == null && go.GetComponent<IPointerDownHandler>() == null && go.GetComponent<IPointerUpHandler>() == null)
        {
            Input.PointAt(go);
            Input.PressKey(KeyCode.Mouse0);
            Input.PressButton("Fire1");
            return;
        }
        // The pointer is on the button, inside the screen.
        Input.SetMousePosition(Input.ScreenMiddle);
        Button button = go.GetComponent<Button>();
        if (button != null && button.interactable) button.onClick.Invoke();
        Toggle toggle = go.GetComponent<Toggle>();
        if (toggle != null && toggle.interactable) toggle.isOn = !toggle.isOn;
        var data = new PointerEventData(null) { position = Input.mousePosition };
        foreach (IPointerDownHandler h in go.GetComponents<IPointerDownHandler>()) h.OnPointerDown(data);
        foreach (IPointerUpHandler h in go.GetComponents<IPointerUpHandler>()) h.OnPointerUp(data);
    }

    private static void Set(GameObject go, string value)
    {
        if (go.GetComponent<InputField>() is InputField field && field != null)
        {
            field.text = value;
            field.onEndEdit.Invoke(value);
        }
        else if (go.GetComponent<Slider>() is Slider slider && slider != null) slider.value = Number(value);
        else if (go.GetComponent<Dropdown>() is Dropdown dropdown && dropdown != null) dropdown.value = int.Parse(value);
        else throw new ArgumentException("no input field, slider or dropdown");
    }

    // Calls the public method of that name and argument count on a component of the object.
    private static void Call(GameObject go, string name, string[] args)
    {
        foreach (Component c in go.GetComponents<Component>())
        {
            MethodInfo m = c.GetType().GetMethods().FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args.Length);
            if (m == null) continue;
            object[] values = m.GetParameters().Select((p, i) => Convert(args[i], p.ParameterType)).ToArray();
            object result = m.Invoke(m.IsStatic ? null : c, values);
            if (m.ReturnType != typeof(void)) Console.WriteLine("= " + result);
            return;
        }
        throw new ArgumentException("no public method " + name + " with " + args.Length + " arguments");
    }

    private static object Convert(string s, Type t)
    {
        if (t.IsEnum) return Enum.Parse(t, s, true);
        return System.Convert.ChangeType(s, Nullable.GetUnderlyingType(t) ?? t, CultureInfo.InvariantCulture);
    }

    // mouse X Z [left|right] [down|up|click]: points at the ground position (X, 0, Z) and uses a
    // button (the code reads the buttons "Fire1"/"Fire2" and the keys Mouse0/Mouse1).
    private static void Mouse(string[] w)
    {
        Camera cam = Camera.main ?? throw new ArgumentException("no main camera");
        Input.SetMousePosition(cam.WorldToScreenPoint(new Vector3(Number(w[1]), 0f, Number(w[2]))));
        if (w.Length > 3)
        {
            bool left = w[3] == "left";
            if (!left && w[3] != "right") throw new ArgumentException("left or right");
            string button = left ? "Fire1" : "Fire2";
            string action = w.Length > 4 ? w[4] : "click";
            if (action == "down" || action == "click") Input.PressKey(left ? KeyCode.Mouse0 : KeyCode.Mouse1);
            if (action == "down") Input.HoldButton(button, true);
            else if (action == "up") Input.HoldButton(button, false);
            else if (action == "click") Input.PressButton(button);
            else throw new ArgumentException("down, up or click");
        }
    }

    // Every active object under the scene roots, with its path and depth.
    private static void Walk(Action<GameObject, string, int> visit)
    {
        Walk(Wiring.SceneObjects().Where(g => g.transform.parent == null).Select(g => g.transform), "", 0, visit);
    }

    // Paths as Find takes them: "#n" after the n-th (n > 1) active object of a name among its siblings.
    private static void Walk(IEnumerable<Transform> siblings, string parentPath, int depth, Action<GameObject, string, int> visit)
    {
        var seen = new Dictionary<string, int>();
        foreach (Transform t in siblings.Where(t => t.gameObject.activeSelf).ToList())
        {
            seen[t.name] = seen.GetValueOrDefault(t.name) + 1;
            string path = parentPath + t.name + (seen[t.name] > 1 ? "#" + seen[t.name] : "");
            visit(t.gameObject, path, depth);
            Walk(t.Cast<Transform>(), path + "/", depth + 1, visit);
        }
    }
}
