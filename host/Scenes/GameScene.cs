// Builder of the gameplay scene "scene": the world scripts, the camera, the HUD canvas and its
// panels, the input and build tools, the environment objects and the colonist and goblin prefabs.
// Panels get their sub-panels from Fill and their widgets, plain objects and art from
// Wiring.AutoWire; only what those can't know (templates' parts, fixed groups, links between
// objects) is wired here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

static partial class GameScene
{
    // Wiring kept beside this file for the building jobs (GameScene.Building.cs).
    static partial void WireBuilding();

    // The scene's one-of-a-kind objects: a field of their type links to them, a field of another
    // game component type gets a new child of its own (Fill).
    private static readonly List<Component> singles = new List<Component>();

    /// <summary>
    /// Order matters here. Every root and panel is created first, so the one-of-a-kind list is
    /// complete before Fill links fields to it. Fill then runs before AutoWire, so the sub-panels
    /// it makes get wired too. The hand wiring after AutoWire reads fields that those two set, such
    /// as the satisfaction buttons, the rack's image and the character info panel. Hiding runs
    /// last, after every lookup.
    /// </summary>
    public static void Build()
    {
        // Runs on each build of the scene, so the progress bar, smiley and wall shadow
        // placeholders are registered before any code asks for them.
        GamePlaceholders.Register();
        // The flies over infested fields.
        Engine.RegisterPlaceholder("VFX/flyParticles", () => new GameObject("flyParticles").AddComponent<ParticleSystem>().gameObject);
        // The list is static and would still hold the components of an earlier build. Fill links a
        // field only when exactly one entry matches its type, so stale entries would block every
        // link of their types.
        singles.Clear();

        // Environment: the terrain is the ground plane y = 0, the sea a plane just below it.
        Root("Terrain", typeof(Terrain), typeof(Collider), typeof(NavMeshSourceTag)).GetComponent<Terrain>().terrainData =
            new TerrainData { terrainLayers = new[] { new TerrainLayer() } };
        // The water is a unit box scaled to 2048 x 0.1 x 2048 around (256, -0.5, 256). Its top
        // face is at -0.5 + 0.05 = -0.45, just under the ground, and it spans -768 to 1280 in x
        // and z.
        GameObject water = Root("Water", typeof(WaterColorManager), typeof(BoxCollider));
        water.transform.position = new Vector3(256f, -0.5f, 256f);
        water.transform.localScale = new Vector3(2048f, 0.1f, 2048f);
        // The sea's colours by day and by night, plain values.
        var sea = water.GetComponent<WaterColorManager>();
        (sea.shallowColorDay, sea.deepColorDay, sea.foamColorDay) = (new Color(0.3f, 0.75f, 0.8f), new Color(0.1f, 0.4f, 0.65f), Color.white);
        (sea.shallowColorNight, sea.deepColorNight, sea.foamColorNight) = (new Color(0.1f, 0.2f, 0.35f), new Color(0.02f, 0.06f, 0.15f), new Color(0.5f, 0.55f, 0.65f));
        // Centre (256, 0, 256) and size 512 x 20 x 512 cover x and z from 0 to 512 and heights
        // from -10 to 10.
        NavMeshSurface surface = Root("NavMesh", typeof(NavMeshHandler), typeof(NavMeshSurface)).GetComponent<NavMeshSurface>();
        surface.navMeshData = new NavMeshData();
        surface.center = new Vector3(256f, 0f, 256f);
        surface.size = new Vector3(512f, 20f, 512f);
        // The reflection mixer gets a 512 x 512 render texture with no depth buffer.
        Root("Environment", typeof(PrecipitationManager), typeof(ReflectionMixer), typeof(ReflectionProbe), typeof(UIAudioSource), typeof(WorldAudioManager))
            .GetComponent<ReflectionMixer>().renderTexture = new RenderTexture(512, 512, 0);
        Root("GoblinFactory", typeof(GoblinFactory));

        GameObject world = Root("WorldScripts", typeof(SaveLoadController), typeof(FurnitureFactory), typeof(EquipmentManager),
            typeof(ForumMessageSender), typeof(SaveLoadWorldPieceController), typeof(HighlightManager), typeof(IngameMainMenuHandler));
        world.tag = "WorldScripts";
        // The terrain's material and its grass and forest floor colours by season, plain values.
        SeasonManager seasons = world.GetComponent<SeasonManager>();
        // Shader.Find looks up the shader by name; the material is named "terrain".
        seasons.terrainMaterial = new Material(Shader.Find("Standard")) { name = "terrain" };
        (seasons.terrainGrassSpring, seasons.terrainGrassSummer, seasons.terrainGrassFall, seasons.terrainGrassWinter) =
            (new Color(0.45f, 0.75f, 0.3f), new Color(0.4f, 0.65f, 0.2f), new Color(0.7f, 0.55f, 0.25f), new Color(0.9f, 0.92f, 0.95f));
        (seasons.terrainSplatSpring, seasons.terrainSplatSummer, seasons.terrainSplatFall, seasons.terrainSplatWinter) =
            (new Color(0.3f, 0.5f, 0.2f), new Color(0.25f, 0.45f, 0.15f), new Color(0.45f, 0.35f, 0.15f), new Color(0.75f, 0.78f, 0.8f));
        // Camera.main returns an enabled camera tagged "MainCamera", and the host's mouse command
        // projects its ground points through that camera, so it needs this tag.
        Root("MainCamera", typeof(Camera), typeof(AudioListener), typeof(CameraMovement), typeof(ScreenshotTaker)).tag = "MainCamera";

        // Input and build tools; ClickHandler gives build clicks to the first BuildComponent.
        GameObject tools = Root("ClickHandler", typeof(ConstructionBuildComponent), typeof(FurnitureBuildComponent), typeof(ClickHandler),
            typeof(DesignationComponent), typeof(GridManager));
        // The build tool's popups and ghosts are children of ClickHandler, so their paths start
        // with "ClickHandler/".
        var construction = tools.GetComponent<ConstructionBuildComponent>();
        construction.wallResourcesPopup = Popup(tools.transform, "wallResourcesPopup");
        construction.floorResourcesPopup = Popup(tools.transform, "floorResourcesPopup");
        // Model names each ghost's child "model", which gives the paths
        // "ClickHandler/ghostWall/model" and "ClickHandler/ghostFloor/model". The building wiring
        // finds the ghosts by these paths to add their trigger boxes, so these names must stay as
        // they are.
        construction.ghostWall = Model(tools.transform, "ghostWall");
        construction.ghostFloor = Model(tools.transform, "ghostFloor");
        var grids = tools.GetComponent<GridManager>();
        grids.grid = Wiring.Add<MeshRenderer>(tools.transform, "grid").gameObject;
        grids.halfGrid = Wiring.Add<MeshRenderer>(tools.transform, "halfGrid").gameObject;

        // Colonists and goblins.
        HumanManager humans = world.GetComponent<HumanManager>();
        humans.humanAvatar = Engine.CreateAsset(Placeholders.Wilhelm);
        humans.humanPrefab = Engine.CreateAsset(() => HumanPrefab("Colonist"));
        humans.goblinAvatar = Engine.CreateAsset(Placeholders.Wilhelm);
        humans.goblinPrefab = Engine.CreateAsset(() => HumanPrefab("Goblin"));
        // The controller's default state is idle, and each work and fight bool has a looping state
        // with its hit event.
        humans.humanAnimatorController = GamePlaceholders.HumanAnimator();
        humans.assetReferences = new AssetReferences { name = "AssetReferences" };
        // GetFields() returns the public fields of AssetReferences. Each one gets an asset object
        // named after that field. Each loop pass captures its own f, so every lambda names its own
        // field.
        foreach (FieldInfo f in typeof(AssetReferences).GetFields()) f.SetValue(humans.assetReferences, Engine.CreateAsset(() => new GameObject(f.Name)));

        // The HUD.
        Transform canvas = Wiring.Canvas();
        canvas.gameObject.AddComponent<CanvasHandler>();
        // The canvas's behaviours, CanvasHandler among them, join the one-of-a-kind list, so Fill
        // links fields of those types to this canvas and never makes children for them.
        singles.AddRange(canvas.GetComponents<Behaviour>());
        Wiring.Add<RectTransform>(canvas, "progressbars");
        Wiring.Add<RectTransform>(canvas, "smileys");
        tools.GetComponent<ClickHandler>().draggingGameObject = Wiring.Add<Image>(canvas, "draggingGameObject").gameObject;
        // Panel names each object after its type, e.g. "CharacterPanel". Paths such as
        // "Canvas/BuildSelectPanel/..." depend on that.
        var character = Panel<CharacterPanel>(canvas);
        character.moodBloomImage = Wiring.Add<Image>(character.transform, "moodBloomImage").gameObject;
        // Its sub-panels in the four groups the info buttons switch between.
        var info = Panel<InfoSelectionPanel>(character.transform);
        // The four groups are children of the character panel, not of the info selection panel.
        // Each group object is kept both in the info panel's field and as the parent of its
        // sub-panels.
        Transform happiness = (info.hapinessGroup = Wiring.Add<RectTransform>(character.transform, "happiness").gameObject).transform;
        Transform health = (info.statusGroup = Wiring.Add<RectTransform>(character.transform, "status").gameObject).transform;
        Transform job = (info.professionGroup = Wiring.Add<RectTransform>(character.transform, "profession").gameObject).transform;
        Transform things = (info.equipmentGroup = Wiring.Add<RectTransform>(character.transform, "equipment").gameObject).transform;
        var thoughts = Panel<ThoughtPanel>(happiness);
        // Content makes the list's "content" child and stores it in the panel's field. Rows puts
        // the template row under it, with one Text per name.
        thoughts.templateTextPanel = Rows(thoughts.content = Content(thoughts), "templateText", "templateImpact");
        var wishes = Panel<WishPanel>(happiness);
        var expectations = Panel<ExpectationsPanel>(happiness);
        expectations.buildComponent = construction;
        var effects = Panel<HealthPanel>(health);
        effects.templateTextPanel = Rows(effects.content = Content(effects), "templateText", "templateSeverity", "templateDuration");
        // The name array is empty but has one entry per FoodRation value, so the group follows the
        // enum's size.
        effects.foodRationButtons = Wiring.Group(effects.transform, "foodRationButtons", new string[Enum.GetValues(typeof(FoodRation)).Length]);
        var traits = Panel<TraitPanel>(health);
        traits.templateTextPanel = Rows(traits.content = Content(traits), "templateText");
        var profession = Panel<ProfessionPanel>(job);
        // The experience, next skills and promote button show in the promotion panel, the dumb
        // notice in its own; the panel shows one of the two.
        profession.promotionPanel = Wiring.Add<RectTransform>(profession.transform, "promotionPanel").gameObject;
        profession.dumbPanel = Wiring.Add<RectTransform>(profession.transform, "dumbPanel").gameObject;
        // These fields get their objects under the promotion panel and the dumb panel rather than
        // directly under the profession panel. Showing one of the two panels then shows or hides
        // its widgets as a whole.
        Wiring.WireInto(profession, profession.promotionPanel.transform, "experienceText", "unlockableSkill1", "unlockableSkill2", "unlockableSkill3", "promoteButton");
        Wiring.WireInto(profession, profession.dumbPanel.transform, "dumbPanelText");
        // GetChild(0) needs the promote button to have a child by now, as its wiring gives it; the
        // style goes on that first child.
        profession.promoteButton.transform.GetChild(0).gameObject.AddComponent<ButtonTextStyle>();
        var choices = profession.professionSelectionPanel = Part<CustomSelectionPanel>(profession.transform, "professionSelectionPanel");
        choices.templateButton = Part<CustomSelectionButton>(choices.transform, "templateButton");
        choices.templateButton.gameObject.AddComponent<Button>();
        choices.templateButton.gameObject.AddComponent<TooltipHoverable>();
        var toggles = profession.specializationTogglePanel = Part<CustomTogglePanel>(profession.transform, "specializationTogglePanel");
        toggles.templateToggle = Wiring.Add<Toggle>(toggles.transform, "templateToggle");
        Wiring.Add<Text>(toggles.templateToggle.transform, "Label");
        Panel<CombatSkillPanel>(job);
        var equipment = Panel<CharacterEquipmentPanel>(things);
        // Part<TooltipHoverable> on a canvas object adds an Image, because the object holds no
        // Graphic yet. GetComponent<Image> then returns that Image.
        equipment.equippedWeaponToolImage = Part<TooltipHoverable>(equipment.transform, "equippedWeaponToolImage").GetComponent<Image>();
        equipment.equippedClothingArmorImage = Part<TooltipHoverable>(equipment.transform, "equippedClothingArmorImage").GetComponent<Image>();
        var possession = Panel<PossessionPanel>(things);
        possession.gridPanel = Grid(possession.transform);
        var group = Panel<HumanGroupPanel>(canvas);
        group.detailPanelTemplate = Part<HumanGroupDetailPanel>(group.transform, "detailPanelTemplate").gameObject;
        canvas.GetComponent<CanvasHandler>().humanGroupPanel = group.gameObject;
        Panel<InteractionPanel>(canvas);
        var chain = Panel<InteractionChainPanel>(canvas);
        chain.template = Part<TooltipHoverable>(chain.transform, "template").gameObject;
        Wiring.Add<Image>(chain.template.transform, "icon");
        var team = Panel<TeamPanel>(canvas);
        PortraitPanel portrait = team.template = Part<PortraitPanel>(team.transform, "template");
        Wiring.Add<Image>(portrait.transform, "exclamationMark");
        portrait.moodImage = Part<TooltipHoverable>(portrait.transform, "moodImage").GetComponent<Image>();
        portrait.expectationImage = Part<TooltipHoverable>(portrait.transform, "expectationImage").GetComponent<Image>();

        var buildSelect = Panel<BuildSelectPanel>(canvas);
        ToggleButton category = buildSelect.categoryButtonTemplate = Part<ToggleButton>(buildSelect.transform, "categoryButtonTemplate");
        Wiring.Add<Text>(category.transform, "Text");
        category.gameObject.AddComponent<Highlightable>();
        buildSelect.sectionTemplate = Part<BuildPanelSection>(buildSelect.transform, "sectionTemplate");
        buildSelect.sectionTemplate.gridPanel = Grid(buildSelect.sectionTemplate.transform);
        var buildMenu = Panel<BuildMenuPanel>(canvas);
        // Three toggles, "household", "construction" and "colonySettings", are added as the build
        // menu's children in that order.
        foreach (string mode in new[] { "household", "construction", "colonySettings" }) Part<ToggleButton>(buildMenu.transform, mode);
        buildMenu.GetComponent<ToggleButtonGroup>().selectionMandatory = false;
        buildMenu.GetComponent<ToggleButtonGroup>().clickCanSwitchOff = true;
        // The settings button is a child of the canvas, not of the build menu, although the menu
        // keeps the reference.
        buildMenu.settingsButton = Part<ToggleButton>(canvas, "settingsButton");
        buildMenu.buildComponent = construction;

        var status = Panel<FurnitureStatusPanel>(canvas);
        status.productionPanel = Part<ProductionPanel>(status.transform, "productionPanel").gameObject;
        status.sleepingspotPanel = Part<SleepingspotPanel>(status.transform, "sleepingspotPanel").gameObject;
        status.equipmentStoragePanel = Part<EquipmentStoragePanel>(status.transform, "equipmentStoragePanel").gameObject;
        status.partyPanel = Part<PartyPanel>(status.transform, "partyPanel").gameObject;
        status.customTextPanel = Wiring.Add<RectTransform>(status.transform, "customTextPanel").gameObject;
        Wiring.Add<Text>(status.customTextPanel.transform, "Text");
        var colony = Panel<ColonySettingsPanel>(canvas);
        colony.designationButtonGroup = Wiring.Add<ToggleButtonGroup>(colony.transform, "designationButtonGroup");
        colony.designationButtonGroup.selectionMandatory = false;
        colony.designationButtonGroup.clickCanSwitchOff = true;
        foreach (string f in new[] { "addCutTree", "removeCutTree", "addMine", "removeMine", "addGatherPlant", "removeGatherPlant" })
        {
            // The fields are looked up by built names, e.g. "addCutTree" gives
            // "addCutTreeDesignationButton". GetField finds public fields only and returns null
            // when none matches, so a wrong name makes SetValue throw here.
            typeof(ColonySettingsPanel).GetField(f + "DesignationButton").SetValue(colony, Part<ToggleButton>(colony.designationButtonGroup.transform, f));
        }
        var research = Panel<ResearchPanel>(canvas);
        // The panel itself holds the cards (its Start makes them its children); Escape hides it.
        research.panelContainer = research.gameObject;
        research.templatePanel = Part<TechPanel>(research.transform, "templatePanel");
        research.templatePanel.gameObject.AddComponent<TooltipHoverable>();
        research.templateLinePanel = Part<LinePanel>(research.transform, "templateLinePanel");

        // The message box shows and hides with its background.
        var messageBackground = Wiring.Add<Image>(canvas, "messageBackground");
        var message = Panel<MessagePanel>(messageBackground.transform);
        message.backgroundPanel = messageBackground.gameObject;
        Panel<NotificationPanel>(canvas);
        Panel<SmallMessagePanel>(canvas);
        var floating = Panel<FloatingTextManager>(canvas);
        floating.colonistNameTemplate = Part<Text>(floating.transform, "colonistNameTemplate").gameObject;
        floating.thoughtBubbleTemplate = Part<ThoughtBubble>(floating.transform, "thoughtBubbleTemplate").gameObject;
        floating.staticTemplate = FloatingTextTemplate(floating.transform, "staticTemplate");
        floating.ascendingTemplate = FloatingTextTemplate(floating.transform, "ascendingTemplate");
        var highlights = world.GetComponent<HighlightManager>();
        highlights.highlightArrow = Wiring.Add<RectTransform>(canvas, "highlightArrow").gameObject;
        Wiring.Add<Image>(highlights.highlightArrow.transform, "arrow");
        // GetChild(0) is the household toggle, the first child added to the build menu above, and
        // it becomes the tutorial's highlight target for the furniture menu.
        highlights.furnitureMenuButton = buildMenu.transform.GetChild(0).gameObject.AddComponent<Highlightable>();

        var help = Panel<HelpMenu>(canvas);
        // Enum.GetValues lists the pages by value, and Skip(1) leaves out the first. Every other
        // page gets a content object named after the page.
        help.pageInfos = Enum.GetValues(typeof(HelpMenu.Page)).Cast<HelpMenu.Page>().Skip(1)
            .Select(p => new HelpMenu.PageInfo { page = p, contentObject = Wiring.Add<RectTransform>(help.transform, p.ToString()).gameObject }).ToArray();
        // Each page has its title and text; its category button is captioned with the title.
        foreach (HelpMenu.PageInfo page in help.pageInfos)
        {
            // For a page P this adds the children "title" and "text", labelled "helpTitle_P" and
            // "helpText_P".
            foreach (string part in new[] { "Title", "Text" }) Wiring.Label(Wiring.Add<Text>(page.contentObject.transform, part.ToLower()), "help" + part + "_" + page.page);
        }
        // One category button per page, captioned with the same "helpTitle_P" key as that page's
        // title, in pageInfos order.
        help.categoryButtonGroup = Wiring.Group(help.transform, "categories", help.pageInfos.Select(p => "helpTitle_" + p.page).ToArray());
        help.scrollRect = Wiring.Add<ScrollRect>(help.transform, "scrollRect");
        help.scrollRect.content = Wiring.Add<RectTransform>(help.scrollRect.transform, "content");
        var topRight = Panel<TopRightPanel>(canvas);
        // The help menu and the top right panel share one toggle, which sits under the top right
        // panel.
        help.helpMenuOpenButton = topRight.helpButton = Part<ToggleButton>(topRight.transform, "helpButton");
        var science = Panel<ScienceSummary>(canvas);
        science.researchPanel = research.gameObject;
        var researchButton = Part<ToggleButtonPanelOpener>(science.transform, "researchButton");
        researchButton.panelToOpen = research.gameObject;
        tools.GetComponent<ClickHandler>().researchButton = researchButton.GetComponent<ToggleButton>();
        Panel<ResourcesPanel>(canvas);
        // One description panel for all resource entries, shown while one is hovered.
        var resourceInfo = Panel<ResourceDescriptionPanel>(canvas);
        Panel<SeasonDisplay>(canvas);
        Panel<FpsDisplay>(canvas);
        Panel<CombatModeToggler>(canvas);
        TimeManager time = world.GetComponent<TimeManager>();
        // The group's children follow the name order (pause, normal, fast, veryFast), so index 2
        // is fast and index 3 is veryFast.
        time.timeToggleButtonGroup = Wiring.Group(canvas, "timeControls", "pause", "normal", "fast", "veryFast");
        time.fastButton = time.timeToggleButtonGroup.transform.GetChild(2).GetComponent<ToggleButton>();
        time.veryFastButton = time.timeToggleButtonGroup.transform.GetChild(3).GetComponent<ToggleButton>();

        // The debug switch and its texts sit in the popup that the debug key opens in the editor.
        var debugger = Panel<IngameDebugger>(canvas);
        debugger.debugPopup = Wiring.Add<RectTransform>(debugger.transform, "debugPopup").gameObject;
        Wiring.WireInto(debugger, debugger.debugPopup.transform, "debugStatusText", "debugSwitchButton");
        // Transform.Find returns null when the button has no direct child named "Text", and
        // GetComponent would then throw.
        debugger.debugSwitchButtonText = debugger.debugSwitchButton.transform.Find("Text").GetComponent<Text>();
        var cheats = Panel<CheatMenu>(canvas);
        debugger.cheatMenu = cheats.gameObject;
        // The logger panel is a child of the canvas, not of the cheat menu, so it is hidden on its
        // own at the end.
        cheats.loggerPanel = Panel<LoggerPanel>(canvas).gameObject;
        Panel<TradePanel>(canvas);
        // Spending lifetime satisfaction points; it reads its colonist when shown, so it starts hidden.
        GameObject satisfaction = Wiring.Add<RectTransform>(canvas, "SatisfactionPanel").gameObject;
        // The object is deactivated before SatisfactionPanel is added, so the panel's Awake and
        // OnEnable wait until it is first shown.
        satisfaction.SetActive(false);
        singles.Add(satisfaction.AddComponent<SatisfactionPanel>());
        singles.Add(MainMenuScene.BuildMenu(canvas));
        GameObject gameOver = Root("GameOverCanvas", typeof(RectTransform), typeof(GameOverCanvas));

        // The HUD's sub-panels first: the tutorial's arrow points at some of them.
        Fill(canvas.gameObject);
        highlights.happinessPanelButton = info.happinessButton;
        // Every expectation icon, the portrait template and the happiness button get a
        // Highlightable the tutorial can point at.
        foreach (Component target in expectations.GetIcons().Cast<Component>().Append(portrait).Append(info.happinessButton))
        {
            target.gameObject.AddComponent<Highlightable>();
        }
        // The roots are copied to a list first. Filling the canvas again changes nothing, because
        // Fill skips fields that already hold an object.
        foreach (GameObject root in Wiring.SceneObjects().Where(g => g.transform.parent == null).ToList()) Fill(root);
        // A number panel's input text is its field's own text.
        foreach (NumberPanel number in canvas.GetComponentsInChildren<NumberPanel>(true))
        {
            Wiring.WireInto(number, number.transform, "inputField");
            // The panel's text is the input field's own text component, not a separate Text.
            number.inputText = number.inputField.textComponent;
        }
        // AutoWire runs after every Fill, so the widgets of sub-panels made by Fill are wired too.
        foreach (GameObject root in Wiring.SceneObjects().Where(g => g.transform.parent == null).ToList()) Wiring.AutoWire(root);
        var spend = satisfaction.GetComponent<SatisfactionPanel>();
        // These four buttons come from Fill or AutoWire; each gets a "Text" child for its caption.
        foreach (ToggleButton b in new[] { spend.maxHealthButton, spend.cureIllnessButton, spend.motivationBoostButton, spend.forgetBadThoughtsButton }) Wiring.Add<Text>(b.transform, "Text");
        Wiring.Label(wishes.satisfactionButton, "useSatisfactionRewardPoints");
        // A rack's stored-item image is the button that opens the equipment list again.
        var rack = status.equipmentStoragePanel.GetComponent<EquipmentStoragePanel>();
        // The listener captures rack, so a click shows that rack panel's equipment overview again.
        rack.equipmentImage.gameObject.AddComponent<Button>().onClick.AddListener(() => rack.equipmentOverview.gameObject.SetActive(true));
        Wiring.Captions(cheats);
        // The building wiring finds "Canvas/BuildSelectPanel/buildInfoPanel". Fill names that
        // object after the BuildSelectPanel field, and AutoWire gives it its cost panel, so this
        // call has to come after both.
        WireBuilding();

        // The panels the scene starts with hidden.
        foreach (Component hidden in new Component[] { help, cheats, cheats.loggerPanel.transform, messageBackground, character.characterInfoPanel, resourceInfo })
        {
            // Hiding comes after all wiring, so name lookups above that see only active objects
            // can still reach these panels.
            hidden.gameObject.SetActive(false);
        }
    }

    // A root object with the components (each after the ones it requires), all one-of-a-kind.
    private static GameObject Root(string name, params Type[] types)
    {
        // AddComponent also adds the components a type requires, so the types listed after them
        // find them already there.
        var go = new GameObject(name);
        foreach (Type t in types) go.AddComponent(t);
        // Only Behaviours are recorded, such as cameras, audio listeners and scripts. Colliders,
        // renderers and transforms are not, so Fill never links fields of those types to roots.
        singles.AddRange(go.GetComponents<Behaviour>());
        return go;
    }

    // A child with T and, under the canvas, an Image as panels have.
    private static T Part<T>(Transform parent, string name) where T : Component
    {
        T part = Wiring.Add<T>(parent, name);
        // The Image is added only for canvas objects without a Graphic. A Part<Text> keeps its
        // Text, and a Part<RectTransform> gets an Image, so each object holds one Graphic.
        if (part.transform is RectTransform && part.GetComponent<Graphic>() == null) part.gameObject.AddComponent<Image>();
        return part;
    }

    private static T Panel<T>(Transform parent) where T : Component
    {
        // The object is named after the type and registered as one-of-a-kind. A second panel of
        // the same type or a base type would leave Fill linking neither.
        T panel = Part<T>(parent, typeof(T).Name);
        singles.Add(panel);
        return panel;
    }

    private static GameObject Content(Component list) => Wiring.Add<RectTransform>(list.transform, "content").gameObject;

    // The hidden item row a list clones, with its texts.
    private static GameObject Rows(GameObject content, params string[] texts)
    {
        // The row is named "templateTextPanel" and lies under the list's content.
        var row = Wiring.Add<RectTransform>(content.transform, "templateTextPanel");
        foreach (string text in texts) Wiring.Add<Text>(row, text);
        return row.gameObject;
    }

    // A grid of icons; GridPanel colours an icon's first child (a frame) and the frame's child.
    private static GridPanel Grid(Transform parent)
    {
        GridPanel grid = Part<GridPanel>(parent, "gridPanel");
        grid.templateIcon = Part<GridIcon>(grid.transform, "templateIcon");
        // The template icon's first child is "frame", and the frame's child is "image", as
        // GridPanel colours them.
        Wiring.Add<Image>(Wiring.Add<Image>(grid.templateIcon.transform, "frame").transform, "image");
        grid.templateIcon.gameObject.AddComponent<Highlightable>();
        grid.templateIcon.gameObject.AddComponent<GreyablePanel>();
        return grid;
    }

    private static FloatingText FloatingTextTemplate(Transform parent, string name)
    {
        FloatingText template = Part<FloatingText>(parent, name);
        template.text = Wiring.Add<Text>(template.transform, "text");
        template.text.gameObject.AddComponent<Animation>();
        return template;
    }

    private static ResourcesPopup Popup(Transform parent, string name)
    {
        // The popup's text is a TextMesh on the popup's own object; its background is a sprite in
        // a child.
        ResourcesPopup popup = Wiring.Add<ResourcesPopup>(parent, name);
        popup.text = popup.gameObject.AddComponent<TextMesh>();
        popup.background = Wiring.Add<SpriteRenderer>(popup.transform, "background");
        return popup;
    }

    // An object whose first child is a rendered model.
    private static GameObject Model(Transform parent, string name)
    {
        // A plain child with a Transform only; its "model" child carries the renderer.
        GameObject go = Wiring.Add<Transform>(parent, name).gameObject;
        Wiring.Add<MeshRenderer>(go.transform, "model");
        return go;
    }

    // HumanMonoBehaviour brings its NavMeshAgent, NavMeshObstacle and AudioSource.
    private static GameObject HumanPrefab(string name)
    {
        var go = new GameObject(name);
        // The ragdoll is added after HumanMonoBehaviour, whose required agent, obstacle and audio
        // source come with it.
        go.AddComponent<HumanMonoBehaviour>();
        go.AddComponent<RagdollWilhelm>();
        return go;
    }

    // For the null component fields under root, as the scene would have them: a link to the
    // one-of-a-kind object of that type, else a new child with a game component of that type
    // (filled in turn; a template named *template* too, a bare one for a GameObject template).
    private static void Fill(GameObject root)
    {
        // The queue starts with every MonoBehaviour under root, inactive ones included. Components
        // that Fill adds are queued as well, so new children are filled in turn, breadth first.
        var queue = new Queue<MonoBehaviour>(root.GetComponentsInChildren<MonoBehaviour>(true));
        while (queue.Count > 0)
        {
            MonoBehaviour mb = queue.Dequeue();
            // The loop climbs from the concrete type through its base types while they belong to
            // the game assembly. It stops at the first engine type, e.g. MonoBehaviour.
            // DeclaredOnly visits each field once, on the type that declares it.
            for (Type t = mb.GetType(); t.Assembly == typeof(HumanManager).Assembly; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Type type = f.FieldType;
                    // Only serialized fields count: public or [SerializeField], without
                    // [NonSerialized]. A field already holding a live Unity object is left alone.
                    // A value that is no Unity object casts to null and reaches the type checks,
                    // which skip it.
                    if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsDefined(typeof(NonSerializedAttribute)) || f.GetValue(mb) as UnityEngine.Object != null) continue;
                    // "emplate" matches both "template" and "Template". A field such as
                    // rowTemplate of type GameObject gets a bare canvas child named "rowTemplate".
                    if (type == typeof(GameObject) && f.Name.Contains("emplate"))
                    {
                        f.SetValue(mb, Wiring.Add<RectTransform>(mb.transform, f.Name).gameObject);
                    }
                    else if (typeof(Component).IsAssignableFrom(type))
                    {
                        // When exactly one one-of-a-kind component has the field's type, or
                        // derives from it, the field links to it.
                        List<Component> links = singles.Where(type.IsInstanceOfType).ToList();
                        if (links.Count == 1) f.SetValue(mb, links[0]);
                        // No child is made when one or more one-of-a-kind components match, or
                        // when the field's type lies in another assembly than the declaring type.
                        // A Text field in a game script, for example, is left to AutoWire. Nor is
                        // one made for an abstract type, or when this object or a parent already
                        // has that type. The last check keeps a field that points back to an
                        // enclosing panel type from nesting copies forever.
                        if (links.Count > 0 || type.Assembly != t.Assembly || type.IsAbstract || Inside(mb.transform, type)) continue;
                        // The new child is a canvas part named after the field, with an Image.
                        // AddComponent brings the type's required components, and all its
                        // MonoBehaviours are queued for filling.
                        Component part = Part<RectTransform>(mb.transform, f.Name).gameObject.AddComponent(type);
                        foreach (MonoBehaviour inner in part.GetComponents<MonoBehaviour>()) queue.Enqueue(inner);
                        f.SetValue(mb, part);
                    }
                }
            }
        }
    }

    // Whether t or one of its parents has a component of that type.
    private static bool Inside(Transform t, Type type)
    {
        // The check starts with t itself, then walks each parent up to the scene root; it is false
        // only when none of them has the type.
        for (; t != null; t = t.parent)
        {
            if (t.GetComponents<Component>().Any(type.IsInstanceOfType)) return true;
        }
        return false;
    }
}
