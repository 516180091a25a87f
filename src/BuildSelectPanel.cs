/*
 * Builds and switches the build menu's category tabs and icon grids. Two configurations, household
 * and construction, are filled from hard-coded category lists plus furniture descriptions that
 * name their own section. The setup runs as an iterator that ConfigurationStep can advance one
 * icon at a time, or that ConfigurationAll finishes at once; Configure and OnCategorySelection
 * call ConfigurationAll first. Configure shows one configuration's category buttons and
 * OnCategorySelection activates one section. That section's category type then decides whether
 * icon clicks, delete toggles and hover info go to the furniture or the construction build
 * component.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Implements EscapableMenu so the in-game menu handler can close build mode while this panel is
/// enabled.
/// </summary>
public class BuildSelectPanel : MonoBehaviour, EscapableMenu
{
    public FurnitureBuildComponent furnitureBuildComponent;
    public ConstructionBuildComponent constructionBuildComponent;
    public BuildInfoPanel buildInfoPanel;
    public GameObject sectionContainer;
    public ToggleButtonGroup categoryButtonGroup;
    public ToggleButton categoryButtonTemplate;
    public BuildPanelSection sectionTemplate;

    /// <summary>
    /// Chooses which configuration GetCurrentConfiguration returns; only Configure sets it.
    /// </summary>
    private BuildSelectPanelMode buildSelectPanelMode;
    /// <summary>
    /// The section last activated by OnCategorySelection. It is null until the first selection, and
    /// GetCurrentCategoryType and GetIconInCurrentSection need it to be set.
    /// </summary>
    private BuildPanelSection currentSection;

    /// <summary>
    /// Both are null until the configuration stepper first runs; each holds matching lists of
    /// category buttons and sections.
    /// </summary>
    private Configuration furnitureConfiguration;
    private Configuration constructionConfiguration;

    public ToggleButton deleteButton;
    public ScienceSummary scienceSummary;

    /// <summary>
    /// Guards Init so that Awake and ConfigurationStep can both call it, and setup works whichever
    /// of them runs first.
    /// </summary>
    private bool initialized = false;

    private void Awake()
    {
        Init();
    }

    private void Init()
    {
        if (initialized)
        {
            return;
        }

        initialized = true;

        // The templates stay hidden and are only cloned, so they never appear as a section or
        // button themselves.
        sectionTemplate.gameObject.SetActive(false);

        // The group's selected index is passed straight through as a section index of the current
        // configuration, so button order must match section order.
        categoryButtonGroup.onButtonPressed.AddListener(() => OnCategorySelection(categoryButtonGroup.selectedButton));
        categoryButtonTemplate.gameObject.SetActive(false);

        // Pressing or releasing the delete button switches delete mode for the current category
        // type.
        deleteButton.pressedAction = UpdateDeleteMode;
    }

    //by default all the configuration is stepped in one frame, however
    //it is possible to break it up iteratively
    public bool ConfigurationStep()
    {
        // Each call advances the setup by one step, which is roughly one icon or one category. It
        // returns true once the stepper yields its final true.
        Init();

        if (configurationSetup == null)
        {
            // The enumerator is created once and never replaced, so the whole setup is performed a
            // single time per panel.
            configurationSetup = ConfigurationStepper().GetEnumerator();
        }

        configurationSetup.MoveNext();

        return configurationSetup.Current;
    }

    private void ConfigurationAll()
    {
        // Caps the loop so it ends even if completion is never reported. Since each step places at
        // most one icon, the cap also bounds how much setup one call can do.
        int iterationLimit = 100000;
        for(int i = 0; i < iterationLimit; i++)
        {
            if (ConfigurationStep())
            {
                break;
            }
        }
    }

    /// <summary>
    /// Lazily created iterator over ConfigurationStepper, shared by every ConfigurationStep call.
    /// </summary>
    IEnumerator<bool> configurationSetup;

    IEnumerable<bool> ConfigurationStepper()
    {
        // Reports completion at once when the configurations already exist.
        if (furnitureConfiguration != null)
        {
            yield return true;
        }

        furnitureConfiguration = new Configuration();
        constructionConfiguration = new Configuration();

        // Each Category becomes one tab button and one section, in this order. categoryName is the
        // localization key for the button label, and contents are the ids shown as icons.
        List<Category> furnitureCategories = new List<Category>
        {
            new Category
            (
                BuildSelectCategoryType.Furniture,
                "life",
                new List<string> { "appleBasket", "foodShelfCampfire", "foodShelfKitchen", "foodShelfBakery", "potionMedicineStorage", "beerRefillBarrel", "sleepingBag", "bedWoodSimple0", "bedStoneSimple0", "bonfire", "graveSimple", "graveWood", "graveStone" }
            ),
            new Category
            (
                BuildSelectCategoryType.Furniture,
                "farming",
                new List<string>{ "farmTomatoSoil", "farmStrawberrySoil", "farmPotatoSoil", "farmWheatSoil", "farmPumpkinSoil", "farmHealingPlantSoil", "wellWood", "campfire", "brewery", "kitchen", "bakery" }
            ),
            new Category
            (
                BuildSelectCategoryType.Furniture,
                "work",
                new List<string>{ "bookStand", "bookStandScrolls", "workbench", "masonsWorkbench", "bookshelf", "medicineCabinet", "potionLab", "tailor" }
            ),
            new Category
            (
                BuildSelectCategoryType.Furniture,
                "military",
                new List<string>{ "bowmaker", "forge", "watchtower", "watchtowerStone", "trainingDummy" }
            ),
            new Category
            (
                BuildSelectCategoryType.Furniture,
                "lights",
                new List<string>{
                    "lightGroundTorch0",
                    "lightGroundLantern0",
                    "lightGroundLantern1",
                    "lightGroundLantern4",
                    "lightGroundLantern5",
                    "lightGroundLantern2",
                    "lightGroundLantern3",
                    "lightWallTorch0",
                    "lightWallTorch1",
                    "lightWallTorch2",
                    "lightWallTorch3",
                    "lightWallTorch4",
                    "chandelier"
                }
            ),
            new Category
            (
                BuildSelectCategoryType.Furniture,
                "seating",
                new List<string>{
                    "chairStump0",
                    "chairStump2",
                    "chairStump1",
                    "chairStump3",
                    "chairStoneBlock0",
                    "chairPlanks0",
                    "chairPlanks1",
                    "chairStoneSimple0",
                    "chairStoneSimple1",
                    "chairPlanks2",
                    "chairPlanks3",
                    "benchLog0",
                    "benchLog1",
                    "benchLog2",
                    "benchBeer0",
                    "benchPlanks0",
                    "armchair0",
                    "sofa0"
                }
            ),
            new Category
            (
                BuildSelectCategoryType.Furniture,
                "tables",
                new List<string>{
                    "tableLog0",
                    "tableLog1",
                    "tablePlanks0",
                    "tableStoneSimple0",
                    "tablePlanks1",
                    "tableLowLog0",
                    "tableLowPlanks0",
                    "tableBeer0"
                }
            ),
            new Category
            (
                BuildSelectCategoryType.Furniture,
                "storage",
                new List<string>{
                    "equipmentRackTool0",
                    "equipmentRackWeapon0",
                    "equipmentRackWeapon1",
                    "equipmentStandArmor0",
                    "equipmentStandClothes0",
                    "barrel1",
                    "chest0",
                    "chest1",
                    "closetWoodPlanks0Variation0",
                    "shelfWoodPlanks0Variation0",
                    "shelfWoodPlanks0Variation1",
                    "dresserWoodPlanks0Variation0",
                    "dresserWoodPlanks0Variation1",
                    "dresserWoodPlanks0Variation2",
                    "closetWoodLog0Variation0",
                    "shelfWoodLog0Variation0",
                    "shelfWoodLog0Variation1",
                    "dresserWoodLog0Variation0",
                    "dresserWoodLog0Variation1",
                    "dresserWoodLog0Variation2",
                    "closetStoneBlock0Variation0",
                    "shelfStoneBlock0Variation0",
                    "shelfStoneBlock0Variation1",
                    "dresserStoneBlock0Variation0",
                    "dresserStoneBlock0Variation1",
                    "dresserStoneBlock0Variation2",
                    "closetWoodPlanks1Variation0",
                    "shelfWoodPlanks1Variation0",
                    "shelfWoodPlanks1Variation1",
                    "dresserWoodPlanks1Variation0",
                    "dresserWoodPlanks1Variation1",
                    "dresserWoodPlanks1Variation2",
                }
            ),
            new Category
            (
                BuildSelectCategoryType.Furniture,
                "decoration",
                new List<string>{
                    "potWood0Variation0",
                    "potWood0Variation1",
                    "potWood0Variation2",
                    "potWood0Variation3",
                    "potWood0Variation4",
                    "potWood0Variation5",
                    "potWood1Variation0",
                    "potWood1Variation1",
                    "potWood1Variation2",
                    "potWood1Variation3",
                    "potWood1Variation4",
                    "potWood1Variation5",
                    "potStone0Variation0",
                    "potStone0Variation1",
                    "potStone0Variation2",
                    "potStone0Variation3",
                    "potStone0Variation4",
                    "potStone0Variation5",
                    "vase0Variation0",
                    "vase0Variation1",
                    "vase0Variation2",
                    "windowBoxWood0Variation0",
                    "windowBoxWood0Variation1",
                    "windowBoxWood0Variation2",
                    "windowBoxWood0Variation3",
                    "windowBoxWood0Variation4",
                    "windowBoxWood0Variation5",
                    "hedge0",
                    "hedge0Corner",
                    "chimney0",
                    "chimney1",
                    "statueFounder",
                }
            )
        };

        // The construction menu mixes types: walls and fortifications are Wall, floors are Floor,
        // and doors, windows and pillars are Furniture. Clicks on those last three therefore go to
        // the furniture build component even though they appear in construction mode.
        List<Category> constructionCategories = new List<Category>
        {
            new Category
            (
                BuildSelectCategoryType.Wall,
                "walls",
                new List<string> {"woodWall", "cleanWoodWallCross", "cleanWoodWallUp", "roughWoodWall", "woodWallOverlap", "stoneWall", "stoneWallCleanBricks", "stoneWallCleanTile", "fachwerk0Wall", "fachwerk1Wall", "fachwerk2Wall", "fachwerk3Wall", "fenceWoodSimple", "fenceWoodLogLeather" }
            ),
            new Category
            (
                BuildSelectCategoryType.Wall,
                "fortifications",
                new List<string> {"palisade", "woodWallDefense0", "stoneWallDefense0", "stoneWallDefense1"}
            ),
            new Category
            (
                BuildSelectCategoryType.Floor,
                "floors",
                new List<string> {
                    "woodFloor",
                    "cleanWoodFloor",
                    "medievalWoodFloor",
                    "parquet",
                    "ornamentWoodFloor",
                    "ornamentWoodFloorCross",
                    "ornamentWoodFloorMetal",
                    "ornamentWoodFloorMetalCross",
                    "stoneFloor",
                    "stoneFloorCleanBricks",
                    "stoneFloorCleanTiles",
                    "pathStoneRound",
                    "pathDirtFull",
                }
            ),
            new Category
            (
                BuildSelectCategoryType.Furniture,
                "doors",
                new List<string>{ "doorWood0", "doorWood1", "doorWood2", "doorWood3" }
            ),
            new Category
            (
                BuildSelectCategoryType.Furniture,
                "windows",
                new List<string>{ "windowWood0", "windowWood1", "windowWood2", "windowWood3", "windowWood4" }
            ),
            new Category
            (
                BuildSelectCategoryType.Furniture,
                "pillars",
                new List<string>
                {
                    "woodPillar0Variation0",
                    "woodPillar0Variation1",
                    "woodPillar0Variation2",
                    "woodPillar0Variation3",
                    "woodPillar0Variation4",
                    "woodPillar0Variation5",
                    "woodPillar1Variation0",
                    "woodPillar1Variation1",
                    "woodPillar1Variation2",
                    "woodPillar1Variation3",
                    "woodPillar1Variation4",
                    "woodPillar1Variation5",
                    "woodPillar2",
                    "stonePillar0",
                }
            ),
        };

        // Every inner step, including its final true, becomes a false here, so the caller sees
        // true only after both configurations are done.
        foreach (bool tf in SetUpSpecificConfiguration(furnitureCategories, furnitureConfiguration))
        {
            yield return false;
        }

        foreach (bool tf in SetUpSpecificConfiguration(constructionCategories, constructionConfiguration))
        {
            yield return false;
        }

        yield return true;
    }
    
    /// <summary>
    /// First appends the furniture descriptions that name one of these categories. It then
    /// instantiates a button and a section per category and fills each section's grid, yielding
    /// after every icon and every category so the work can be spread over several calls.
    /// </summary>
    private IEnumerable<bool> SetUpSpecificConfiguration(List<Category> categories, Configuration configuration)
    {
        foreach (var desc in FurnitureFactory.GetFurnitureDescriptionsWithCustomBuildSection())
        {
            // FindIndex takes the first category whose name matches; a description whose section
            // name matches no category in this list is skipped here.
            var index = categories.ToList().FindIndex(x => x.categoryName == desc.buildPanelSection);
            if(index >= 0)
            {
                // Category is a struct, so the indexer returns a copy, but contents is a list
                // reference shared with the stored item, so the Add still reaches the stored
                // category.
                categories[index].contents.Add(desc.name);
            }
        }
        yield return false;

        foreach (var category in categories)
        {
            GameObject buttonInstantiation = Instantiate(categoryButtonTemplate.gameObject);
            // Passing false keeps the template's local layout values instead of preserving its
            // world position under the new parent.
            buttonInstantiation.transform.SetParent(categoryButtonGroup.transform, false);
            // The label text is expected on the button's first child.
            buttonInstantiation.transform.GetChild(0).GetComponent<Text>().text = Localization.GetText(category.categoryName);
            buttonInstantiation.SetActive(true);
            // Buttons and sections are appended in the same order, which keeps categoryButtons[i]
            // paired with sections[i].
            configuration.categoryButtons.Add(buttonInstantiation.GetComponent<ToggleButton>());

            GameObject sectionInstantiation = Instantiate(sectionTemplate.gameObject);
            sectionInstantiation.GetComponent<BuildPanelSection>().Init(category.type);
            sectionInstantiation.SetActive(true);
            sectionInstantiation.transform.SetParent(sectionContainer.transform, false);
            configuration.sections.Add(sectionInstantiation.GetComponent<BuildPanelSection>());

            foreach(var s in category.contents)
            {
                sectionInstantiation.GetComponent<BuildPanelSection>().AddIcon(s);
                // Yielding per icon lets ConfigurationStep spread the filling of the grid over
                // several calls.
                yield return false;
            }

            yield return false;
        }

        yield return true;
    }

    /// <summary>
    /// Finishes any pending setup, shows only the chosen mode's category buttons, hides every
    /// section and then selects the first category. A mode other than Household or Construction
    /// hides all buttons and makes that selection throw in GetCurrentConfiguration.
    /// </summary>
    public void Configure(BuildSelectPanelMode buildSelectPanelMode)
    {
        ConfigurationAll();

        this.buildSelectPanelMode = buildSelectPanelMode;

        var isFurnitureConfiguration = buildSelectPanelMode == BuildSelectPanelMode.Household;
        var isConstructionConfiguration = buildSelectPanelMode == BuildSelectPanelMode.Construction;

        foreach (var b in furnitureConfiguration.categoryButtons)
        {
            b.gameObject.SetActive(isFurnitureConfiguration);
        }
        foreach (var s in furnitureConfiguration.sections)
        {
            s.gameObject.SetActive(false);
        }

        foreach (var b in constructionConfiguration.categoryButtons)
        {
            b.gameObject.SetActive(isConstructionConfiguration);
        }
        foreach (var s in constructionConfiguration.sections)
        {
            s.gameObject.SetActive(false);
        }

        categoryButtonGroup.ResetButtons();
        OnCategorySelection(0);
    }

    /// <summary>
    /// Throws a NullReferenceException if no section has been selected yet.
    /// </summary>
    public BuildSelectCategoryType GetCurrentCategoryType()
    {
        return currentSection.categoryType;
    }

    /// <summary>
    /// Maps the mode stored by Configure to its configuration; any other mode throws.
    /// </summary>
    Configuration GetCurrentConfiguration()
    {
        switch (buildSelectPanelMode)
        {
            case BuildSelectPanelMode.Household:
                {
                    return furnitureConfiguration;
                }
            case BuildSelectPanelMode.Construction:
                {
                    return constructionConfiguration;
                }
            default:
                {
                    throw new System.Exception("invalid buildSelectPanelMode");
                }
        }
    }

    /// <summary>
    /// Activates only the section at idx in the current mode's configuration and hides the rest. An
    /// idx outside the list, such as -1, hides every section and leaves currentSection pointing at
    /// the previously chosen one.
    /// </summary>
    public void OnCategorySelection(int idx)
    {
        ConfigurationAll();

        int sectionIdx = 0;
        foreach (var s in GetCurrentConfiguration().sections)
        {
            var enabled = idx == sectionIdx;
            s.gameObject.SetActive(enabled);
            if (enabled)
            {
                s.UpdateUI();
                currentSection = s;
                // Switching category clears any selected construction and ends furniture building
                // or deleting.
                constructionBuildComponent.SetConstruction(null);
                furnitureBuildComponent.SetNotBuildingOrDeletingFurniture();
            }
            sectionIdx++;
        }

        // Forces the layout to be recalculated now, so sizes reflect the newly shown section
        // within this frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(gameObject.GetComponent<RectTransform>());
    }

    /// <summary>
    /// Marks as selected every icon in the visible section whose id equals name; does nothing
    /// before a section exists.
    /// </summary>
    public void SetIconSelected(string name)
    {
        if (currentSection != null)
        {
            currentSection.gridPanel.SetIconsSelected(x => x.Equals(name));
        }
    }

    /// <summary>
    /// Called through the delete button's pressedAction. Furniture categories toggle the furniture
    /// component's delete mode, while floor and wall categories pass their type to the construction
    /// component.
    /// </summary>
    private void UpdateDeleteMode()
    {
        switch (GetCurrentCategoryType())
        {
            case BuildSelectCategoryType.Furniture:
                {
                    if (deleteButton.isPressed)
                    {
                        furnitureBuildComponent.SetDeleteMode();
                    }
                    else
                    {
                        furnitureBuildComponent.SetNotBuildingOrDeletingFurniture();
                    }
                    break;
                }
            case BuildSelectCategoryType.Floor:
            case BuildSelectCategoryType.Wall:
                {
                    if (deleteButton.isPressed)
                    {
                        constructionBuildComponent.SetDeleteMode(GetCurrentCategoryType());
                    }
                    else
                    {
                        constructionBuildComponent.SetNotDeleteMode();
                    }
                    break;
                }
            default:
                {
                    break;
                }
        }
    }

    public void SetDeleteModeButton(bool pressed)
    {
        deleteButton.SetIsPressed(pressed, false);
    }

    /// <summary>
    /// Returns whether the pointer is over an icon of the visible section. A click on an unlocked
    /// icon selects it for building in the component that matches the section's category type, and
    /// a click on a locked icon plays the error sound. Hovering shows the info panel with the
    /// icon's lock state.
    /// </summary>
    public bool CheckMouseHitResults(List<RaycastResult> results, bool click)
    {
        if(currentSection == null)
        {
            // No section has been shown yet, so nothing can be hit.
            return false;
        }

        var mouseCheckResult = currentSection.CheckMouseHitResults(results, click);

        if (mouseCheckResult.iconHit)
        {
            var unlocked = ResearchManager.Instance.IsFurnitureOrConstructionUnlocked(mouseCheckResult.iconObject.idObject as string);

            if (mouseCheckResult.click)
            {
                if (unlocked)
                {
                    switch (currentSection.categoryType)
                    {
                        case BuildSelectCategoryType.Furniture:
                            {
                                furnitureBuildComponent.SetBuildingFurniture(mouseCheckResult.iconObject.idObject as string);
                                break;
                            }
                        case BuildSelectCategoryType.Floor:
                        case BuildSelectCategoryType.Wall:
                            {
                                constructionBuildComponent.SetConstruction(mouseCheckResult.iconObject.idObject as string);
                                break;
                            }
                    }
                }
                else
                {
                    UIAudioSource.PlayAudioClip(UISound.Error);
                }
            }
            else
            {
                buildInfoPanel.UpdateInfo(mouseCheckResult.iconObject.idObject as string, currentSection.categoryType, unlocked);
                buildInfoPanel.gameObject.SetActive(true);
            }
        }

        else
        {
            // A click on the panel itself that is not on the delete button cancels furniture
            // building or deleting; the construction selection is not changed here.
            if(mouseCheckResult.click && results.Count > 0 && results.Any(x => x.gameObject == gameObject) && results.All(x => x.gameObject != deleteButton.gameObject))
            {
                furnitureBuildComponent.SetNotBuildingOrDeletingFurniture();
            }
            // Hovering anything other than an icon hides the info panel; a click leaves the panel
            // as it is.
            if (!mouseCheckResult.click)
            {
                buildInfoPanel.gameObject.SetActive(false);
            }
        }

        return mouseCheckResult.iconHit;
    }

    /// <summary>
    /// Finds the first section of the current mode whose grid has the icon and returns the button
    /// at the same index, relying on the paired lists. Returns null if no section contains the
    /// icon.
    /// </summary>
    public ToggleButton GetToggleButtonOfFurniture(string furnitureName)
    {
        int sectionIndex = GetCurrentConfiguration().sections.FindIndex(x => x.gridPanel.GetIcon(furnitureName) != null);
        if(sectionIndex < 0)
        {
            return null;
        }
        return GetCurrentConfiguration().categoryButtons[sectionIndex];
    }

    /// <summary>
    /// Requires a selected section and throws if currentSection is null.
    /// </summary>
    public GridIcon GetIconInCurrentSection(string iconName)
    {
        return currentSection.gridPanel.GetIcon(iconName);
    }

    private void OnEnable()
    {
        // The handler's list holds this panel only while it is enabled; OnDisable removes it
        // again.
        IngameMainMenuHandler.escapableMenus.Add(this);
    }

    /// <summary>
    /// Leaves any game mode and returns true only if a mode other than None was active, so the
    /// caller can tell whether Escape changed anything.
    /// </summary>
    public bool Escape()
    {
        bool did = GameState.Instance.gameMode != GameMode.None;

        GameState.Instance.gameMode = GameMode.None;

        return did;
    }

    private void OnDisable()
    {
        IngameMainMenuHandler.escapableMenus.Remove(this);
    }

    /// <summary>
    /// categoryButtons[i] and sections[i] belong to the same category, because
    /// SetUpSpecificConfiguration appends them together.
    /// </summary>
    private class Configuration
    {
        public List<ToggleButton> categoryButtons = new List<ToggleButton>();
        public List<BuildPanelSection> sections = new List<BuildPanelSection>();
    }

    /// <summary>
    /// Hard-coded description of one tab: its category type, label key and icon ids.
    /// </summary>
    private struct Category
    {
        public BuildSelectCategoryType type;
        public string categoryName;
        public List<string> contents;

        public Category(BuildSelectCategoryType type, string categoryName, List<string> contents)
        {
            this.type = type;
            this.categoryName = categoryName;
            this.contents = contents;
        }
    }
}

/// <summary>
/// Decides which build component handles an icon click and how the delete toggle acts,
/// independently of household or construction mode.
/// </summary>
public enum BuildSelectCategoryType
{
    Furniture,
    Floor,
    Wall
}
