// Builder of the scene "crewSelect": difficulty choice, then the two starting colonists, posed
// in front of two portrait cameras.
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the crew selection scene. Two portrait cameras each render only layer 8 into their own
/// 240 x 340 texture, and the crew panel and each portrait button receive those textures. The
/// canvas holds the world settings panel with three difficulty buttons, the crew panel with its
/// trait and experience templates, and a continue button. AutoWire then fills the remaining fields,
/// and the labels come last.
/// </summary>
static class CrewSelectScene
{
    public static void Build()
    {
        var audio = new GameObject("UIAudioSource").AddComponent<UIAudioSource>();
        var crewConfig = new GameObject("CrewConfigManager").AddComponent<CrewConfigManager>();
        // CrewConfigManager poses the colonists on layer 8 at x = 0 and x = 5.
        var textures = new RenderTexture[2];
        for (int i = 0; i < 2; i++)
        {
            var cam = new GameObject("PortraitCamera" + i).AddComponent<Camera>();
            // Camera i sits at x = 5 * i, 1.5 up and 3 back along z, so camera 0 frames x = 0 and
            // camera 1 frames x = 5.
            cam.transform.position = new Vector3(5 * i, 1.5f, -3f);
            cam.cullingMask = 1 << 8;
            cam.targetTexture = textures[i] = new RenderTexture(240, 340, 16);
        }

        Transform canvas = Wiring.Canvas();
        var crewCanvas = canvas.gameObject.AddComponent<CrewSelectCanvas>();
        var world = crewCanvas.worldSettingsPanel = Wiring.Add<WorldSettingsPanel>(canvas, "worldSettingsPanel");
        world.difficultyButtonGroup = Wiring.Group(world.transform, "difficultyButtonGroup", "difficulty_0_Title", "difficulty_1_Title", "difficulty_2_Title");
        var crew = crewCanvas.crewSelectPanel = Wiring.Add<CrewSelectPanel>(canvas, "crewSelectPanel");
        crew.humanTextures = textures;
        crew.portraitButtonGroup = Wiring.Group(crew.transform, "portraitButtonGroup", null, null);
        // Child i of the portrait group shows texture i, the one that camera i fills.
        for (int i = 0; i < 2; i++) Wiring.Add<RawImage>(crew.portraitButtonGroup.transform.GetChild(i), "portrait").texture = textures[i];
        crew.traitTemplate = Wiring.Add<Text>(crew.transform, "traitTemplate").gameObject;
        crew.experienceTemplate = Wiring.Add<TooltipHoverable>(crew.transform, "experienceTemplate").gameObject;
        Wiring.Add<Text>(crew.experienceTemplate.transform, "Text");
        Wiring.Add<SkillLevelDisplay>(crew.experienceTemplate.transform, "SkillLevelDisplay");
        crewCanvas.continueButton = (Button)Wiring.Widget(Wiring.Add<Button>(canvas, "continueButton"));
        crewCanvas.continueButtonText = crewCanvas.continueButton.transform.Find("Text").GetComponent<Text>();
        Wiring.AutoWire(canvas.gameObject);
        Wiring.AutoWire(audio.gameObject);
        Wiring.AutoWire(crewConfig.gameObject);
        // backButton and randomizeButton are never assigned above, so these labels depend on
        // AutoWire having run first.
        Wiring.Label(crewCanvas.backButton, "back");
        Wiring.Label(crew.randomizeButton, "randomize");
    }
}
