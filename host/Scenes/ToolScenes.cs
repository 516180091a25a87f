// Builders of the tool scenes that the editor opens by hand; the start opens one with --scene NAME.
// (The translators dashboard is no scene of its own: it sits in the main menu, whose texts load
// the translations it reports on, and its refresh reloads the menu.)
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

static class ToolScenes
{
    // The world-piece editor: the world scripts that paint foliage and place, save and load
    // furniture (SaveLoadWorldController's Save/Load make the whole-world snapshot), a ground of
    // 32 x 32 cells seen from above, and the god-mode canvas with its tool toggles, biome list,
    // piece name, load/save buttons and the two lists of placeables.
    public static void GodMode()
    {
        WorldScripts(typeof(FurnitureFactory), typeof(DayTimeController), typeof(SaveLoadWorldPieceController), typeof(SaveLoadWorldController));
        new GameObject("Terrain").AddComponent<Terrain>().gameObject.AddComponent<Collider>();
        Camera("MainCamera", new Vector3(16f, 40f, 16f), "MainCamera");
        Transform canvas = Wiring.Canvas();
        var god = canvas.gameObject.AddComponent<GodMode>();
        god.furnitureSelectPanel = PlaceableSelect(canvas, "furnitureSelectPanel");
        god.foliageSelectPanel = PlaceableSelect(canvas, "foliageSelectPanel");
        Wiring.AutoWire(canvas.gameObject);
        Wiring.Captions(god);
    }

    // A list of placeables: its buttons are clones of the template, the group's first child, so
    // the n-th entry is button n of the group.
    private static GodModePlaceableSelect PlaceableSelect(Transform parent, string name)
    {
        var select = Wiring.Add<GodModePlaceableSelect>(parent, name);
        select.toggleButtonGroup = Wiring.Add<ToggleButtonGroup>(select.transform, "buttons");
        select.toggleButtonTemplate = Wiring.Add<ToggleButton>(select.toggleButtonGroup.transform, "toggleButtonTemplate");
        Wiring.Add<Text>(select.toggleButtonTemplate.transform, "Text");
        return select;
    }

    // The furniture editor: the piece stands on cell (0, 10) under a camera, new markers appear two
    // units before the cell; markers are dragged with the mouse (Fire1, Shift, RotateLeft/Right,
    // control) and the JSON panel shows them.
    public static void FurnitureEditor()
    {
        WorldScripts(typeof(FurnitureFactory), typeof(DayTimeController));
        Camera("MainCamera", new Vector3(0f, 20f, 10f), "MainCamera");
        var editor = new GameObject("FurnitureEditor").AddComponent<FurnitureEditor>();
        editor.transform.position = new Vector3(0.5f, 0f, 10.5f);
        // A marker is hit by the mouse ray through its collider.
        editor.interactionMarkerTemplate = Engine.CreateAsset(() => new GameObject("interactionMarker"));
        editor.interactionMarkerTemplate.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.1f, 0.5f);
        Transform canvas = Wiring.Canvas();
        var panel = Wiring.Add<FurnitureEditorPanel>(canvas, "FurnitureEditorPanel");
        panel.showJsonButton = Wiring.Add<ToggleButton>(panel.transform, "showJsonButton");
        Wiring.Add<JsonPanel>(panel.transform, "JsonPanel");
        editor.rotationTooltip = Wiring.Add<RectTransform>(canvas, "rotationTooltip").gameObject;
        editor.rotationTooltipText = Wiring.Add<Text>(editor.rotationTooltip.transform, "rotationTooltipText");
        Wiring.AutoWire(canvas.gameObject);
    }

    // The photo studio: the colonist model before the photo camera; the panel's button writes the
    // photo named in its field.
    public static void PhotoStudio()
    {
        Object.Instantiate(Resources.Load<GameObject>("Characters/Wilhelm/Wilhelm"));
        Camera photoCamera = Camera("PhotoCamera", new Vector3(0f, 1f, -3f));
        photoCamera.gameObject.AddComponent<TextureSaver>().photoCamera = photoCamera;
        Transform canvas = Wiring.Canvas();
        Wiring.Add<PhotoStudioPanel>(canvas, "PhotoStudioPanel");
        Wiring.AutoWire(canvas.gameObject);
    }

    // The gameplay scene with the free camera beside the game camera: switchCamera flies it,
    // switchUIHidden, cinematicToggle and the camera axes steer it. Both start over the middle of
    // the world, where the scene holds the game camera.
    public static void CinematicCamera()
    {
        GameScene.Build();
        Camera gameCamera = GameObject.FindWithTag("MainCamera").GetComponent<Camera>();
        gameCamera.GetComponent<CameraMovement>().SetCameraPos(new Vector3(256f, 0f, 256f), -1f);
        Camera camera = Camera("CinematicCamera", gameCamera.transform.position, "MainCamera");
        camera.gameObject.AddComponent<AudioListener>();
        var cinematic = camera.gameObject.AddComponent<CinematicCamera>();
        cinematic.gameCamera = gameCamera;
        cinematic.canvas = GameObject.Find("Canvas").GetComponent<Canvas>();
        cinematic.cinematicCanvas = Wiring.Canvas("CinematicCanvas").GetComponent<Canvas>();
        cinematic.camSpeedText = Wiring.Add<Text>(cinematic.cinematicCanvas.transform, "camSpeedText");
        cinematic.autoRotationTargetTemplate = Engine.CreateAsset(() => new GameObject("autoRotationTarget"));
    }

    // The reflection baker: a test world with day time, seasons and weather (the snow falls around
    // the game camera); it bakes a cubemap per combination into the project's
    // Resources/reflectionBaked folder.
    public static void ReflectionBaker()
    {
        var precipitation = new GameObject("Environment").AddComponent<PrecipitationManager>();
        precipitation.cameraMovement = new GameObject("GameCamera").AddComponent<CameraMovement>();
        precipitation.snowflakeTemplate = Wiring.Add<Transform>(precipitation.transform, "snowflakeTemplate").gameObject;
        GameObject world = WorldScripts(typeof(DayTimeController), typeof(SeasonManager), typeof(WeatherManager), typeof(WorldCreator));
        Camera camera = Camera("ReflectionCamera", new Vector3(256f, 2f, 256f), "MainCamera");
        camera.gameObject.AddComponent<ReflectionProbeBaker>().reflectionCamera = camera;
        Wiring.AutoWire(world);
        Wiring.AutoWire(camera.gameObject);
        Directory.CreateDirectory(Application.dataPath + "/Resources/reflectionBaked");
    }

    // The roof prototype: a hipped roof with its ridges over a 6 x 4 footprint, as the straight
    // skeleton test spawns it.
    public static void RoofPrototype()
    {
        Camera("MainCamera", new Vector3(3f, 20f, 3f), "MainCamera");
        new GameObject("StraightSkeletonTest").AddComponent<StraightSkeletonTest>();
        StraightSkeletonTest.SpawnRoof(new List<Vector2> { new Vector2(0, 0), new Vector2(0, 4), new Vector2(6, 4), new Vector2(6, 0) });
    }

    // The Wilhelm model with the pose exporter ticked, as the scene is saved: its first Update
    // writes the model's rest pose to Application.dataPath/Resources/Characters.
    public static void SkeletonExporter()
    {
        GameObject wilhelm = Object.Instantiate(Resources.Load<GameObject>("Characters/Wilhelm/Wilhelm"));
        var exporter = new GameObject("exporter").AddComponent<SkeletonTransformExporter>();
        exporter.root = wilhelm.transform.Find("Armature").gameObject;
        exporter.targetFile = "Resources/Characters/skeletonTransform_Wilhelm1.bytes";
        exporter.shouldExport = true;
    }

    private static GameObject WorldScripts(params Type[] components)
    {
        var world = new GameObject("WorldScripts") { tag = "WorldScripts" };
        foreach (Type t in components) world.AddComponent(t);
        return world;
    }

    private static Camera Camera(string name, Vector3 position, string tag = "Untagged")
    {
        var camera = new GameObject(name) { tag = tag }.AddComponent<Camera>();
        camera.transform.position = position;
        return camera;
    }
}
