// Scene-building helpers shared by the scene builders: child objects with a component, and the
// automatic wiring of a scene's serialized fields as a saved scene would hold them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

static class Wiring
{
    // A new child object of parent with a T (under a RectTransform, or for a widget, it gets a
    // RectTransform too).
    public static T Add<T>(Transform parent, string name) where T : Component
    {
        var go = new GameObject(name);
        if (parent is RectTransform || typeof(UIBehaviour).IsAssignableFrom(typeof(T))) go.AddComponent<RectTransform>();
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    // For every game component under root, fills the null serialized fields: a UI widget, Graphic,
    // GameObject or Transform becomes a new child named after the field; a game component links to
    // the single one in the scene; art is a blank asset named after the field; events, lists,
    // arrays and strings are empty, as Unity deserializes them. Fields named *template* are left to
    // the builder.
    public static void AutoWire(GameObject root)
    {
        foreach (MonoBehaviour mb in root.GetComponentsInChildren<MonoBehaviour>(true))
        {
            for (Type t = mb.GetType(); t.Assembly != typeof(Object).Assembly; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(mb);
                    bool missing = value is Object o ? o == null : value == null;
                    if (missing && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly
                        && !f.Name.Contains("emplate"))
                    {
                        value = Make(f.FieldType, f.Name, mb.transform);
                        if (value != null) f.SetValue(mb, value);
                    }
                }
            }
        }
    }

    // Fills the named fields of mb as AutoWire would, but under parent.
    internal static void WireInto(MonoBehaviour mb, Transform parent, params string[] fields)
    {
        foreach (string name in fields)
        {
            FieldInfo f = mb.GetType().GetField(name);
            f.SetValue(mb, Make(f.FieldType, name, parent));
        }
    }

    private static object Make(Type type, string name, Transform parent)
    {
        if (type == typeof(string)) return "";
        if (typeof(UnityEventBase).IsAssignableFrom(type) && !type.IsAbstract) return Activator.CreateInstance(type, true);
        if (type.IsArray) return type.GetArrayRank() == 1 ? Array.CreateInstance(type.GetElementType(), 0) : null; // Unity keeps no multidimensional arrays
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return (IList)Activator.CreateInstance(type);
        if (type == typeof(GameObject)) return Add<Transform>(parent, name).gameObject;
        if (type == typeof(Transform) || type == typeof(RectTransform)) return Add<RectTransform>(parent, name);
        if (type.Namespace == "UnityEngine.UI" && typeof(Component).IsAssignableFrom(type))
        {
            if (type.IsAbstract) type = typeof(Text).IsAssignableFrom(type) ? typeof(Text) : null;
            return type == null ? null : Widget(Add<RectTransform>(parent, name).gameObject.AddComponent(type));
        }
        if (typeof(Component).IsAssignableFrom(type) && type.Assembly != typeof(Object).Assembly)
        {
            List<Component> found = SceneObjects().SelectMany(g => g.GetComponents<Component>()).Where(type.IsInstanceOfType).ToList();
            return found.Count == 1 ? found[0] : null;
        }
        if (typeof(Object).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type) && type != typeof(Object) && !type.IsAbstract)
        {
            // Through its shortest constructor (sizes 1, other arguments default) if it has no
            // parameterless one.
            ConstructorInfo ctor = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).OrderBy(c => c.GetParameters().Length).First();
            var asset = (Object)ctor.Invoke(ctor.GetParameters().Select(p => p.ParameterType == typeof(int) ? 1 : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray());
            asset.name = name;
            return asset;
        }
        return null;
    }

    // A widget as Unity makes it: a button has an Image and a child Text; an input field shows
    // its text in a child Text and has a Text placeholder; a dropdown shows its choice in a child
    // Text "Label".
    internal static Component Widget(Component widget)
    {
        if (widget is Button && widget.GetComponent<Image>() == null) widget.gameObject.AddComponent<Image>();
        if (widget is Button && widget.transform.Find("Text") == null) Add<Text>(widget.transform, "Text");
        if (widget is Dropdown dropdown) dropdown.captionText ??= Add<Text>(widget.transform, "Label");
        if (widget is InputField input)
        {
            input.placeholder ??= Add<Text>(widget.transform, "Placeholder");
            input.textComponent ??= Add<Text>(widget.transform, "Text");
        }
        return widget;
    }

    // A UI root: Canvas, GraphicRaycaster and a TooltipManager with its tooltip panel.
    internal static Transform Canvas(string name = "Canvas")
    {
        var root = new GameObject(name);
        root.AddComponent<RectTransform>();
        root.AddComponent<Canvas>();
        root.AddComponent<GraphicRaycaster>();
        root.AddComponent<TooltipManager>().tooltipPanel = Add<Tooltip>(root.transform, "tooltipPanel");
        return root.transform;
    }

    // The localized caption of a widget (its child Text).
    internal static Text Label(Component widget, string key)
    {
        Text text = widget as Text ?? widget.transform.Find("Text")?.GetComponent<Text>() ?? Add<Text>(widget.transform, "Text");
        text.gameObject.AddComponent<TextLocalization>().key = key;
        return text;
    }

    // The captions of a tool's buttons, typed after their fields as the editor's tools have them
    // unlocalized ("goblinAttackButton": "Goblin attack").
    internal static void Captions(MonoBehaviour tool)
    {
        foreach (FieldInfo f in tool.GetType().GetFields().Where(f => f.FieldType == typeof(Button) || f.FieldType == typeof(ToggleButton)))
        {
            var widget = (Component)f.GetValue(tool);
            Text text = widget.transform.Find("Text")?.GetComponent<Text>() ?? Add<Text>(widget.transform, "Text");
            string words = string.Concat(f.Name.Replace("Button", "").Select(c => char.IsUpper(c) ? " " + char.ToLower(c) : c.ToString()));
            text.text = char.ToUpper(words[0]) + words.Substring(1);
        }
    }

    // A ToggleButtonGroup with one ToggleButton child per caption key (null: no caption).
    internal static ToggleButtonGroup Group(Transform parent, string name, params string[] keys)
    {
        var group = Add<ToggleButtonGroup>(parent, name);
        for (int i = 0; i < keys.Length; i++)
        {
            var button = Add<ToggleButton>(group.transform, "button" + i);
            if (keys[i] != null) Label(button, keys[i]);
        }
        return group;
    }

    // Every live scene object (the stand-in keeps them in Engine.objects).
    internal static List<GameObject> SceneObjects()
    {
        var all = (List<GameObject>)typeof(Engine).GetField("objects", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        return all.Where(g => g != null).ToList();
    }
}
