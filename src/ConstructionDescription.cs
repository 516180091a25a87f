/*
 * Loads floor and wall construction definitions from the "construction" JSON text resource into a
 * static dictionary keyed by name, on first use, and tags each one with its build type. Later
 * calls reuse that dictionary. Each description works out model paths and wall rotation from the
 * parity of a grid point, and supplies default wall sizes, icon sprites and localized text. Costs
 * are stored as parallel arrays of resource names and counts. Shown, checked and charged costs
 * multiply a count by the number of parts and then divide by ten, rounding up. FencePost pairs a
 * scene object with its description.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ConstructionDescription : BuildDescription, RequiredTechDescription
{
    /// <summary>
    /// costResources[i] and costCounts[i] describe one cost entry, so the two arrays are read
    /// together by index.
    /// </summary>
    public string[] requiredTech = new string[0];
    public string[] costResources = new string[0];
    public int[] costCounts = new int[0];
    public int fencePostPriority = 50;
    /// <summary>
    /// Any value of zero or less means the default from GetWallHeight is used. The thickness
    /// override below works the same way.
    /// </summary>
    public float wallHeightOverride = -1f;
    public float wallThicknessOverride = -1f;

    public int fortificationStraightVariationCount = 1;

    public ConstructionBuildType buildType { get; private set; }

    static Dictionary<string, ConstructionDescription> descriptions;

    /// <summary>
    /// Dictionary.Add throws if a name appears twice, including a floor and a wall with the same
    /// name.
    /// </summary>
    static void LoadDescriptions()
    {
        // A non-null dictionary doubles as the "already loaded" flag.
        if (descriptions != null)
        {
            return;
        }

        descriptions = new Dictionary<string, ConstructionDescription>();
        ConstructionDescriptions desc = Newtonsoft.Json.JsonConvert.DeserializeObject<ConstructionDescriptions>((Resources.Load("construction") as TextAsset).text);
        foreach (var floorDescription in desc.floors)
        {
            floorDescription.buildType = ConstructionBuildType.Floor;
            descriptions.Add(floorDescription.name, floorDescription);
        }
        foreach (var wallDescription in desc.walls)
        {
            wallDescription.buildType = ConstructionBuildType.Wall;
            descriptions.Add(wallDescription.name, wallDescription);
        }
    }

    public static Dictionary<string, ConstructionDescription> GetDescriptions()
    {
        LoadDescriptions();
        return descriptions;
    }
    public static ConstructionDescription GetDescription(string name)
    {
        LoadDescriptions();
        // An unknown name gives null rather than throwing.
        return descriptions.ContainsKey(name) ? descriptions[name] : null;
    }

    public string name = "";
    public SeasonalDescription seasonalDescription = null;

    public bool usesNumberRepetition = false;
    public bool usesSymmetryRepetition = false;

    public bool isFence = false;
    public bool isFortification = false;

    public string fencePostName;
    public int fencePostMultipleModelCount = 1;

    public bool usesNumberRepetitionX = false;
    public bool usesNumberRepetitionZ = false;
    public bool usesSymmetryRepetitionX = false;
    public bool usesSymmetryRepetitionZ = false;

    public float GetWallHeight()
    {
        // For example, an override of 0 falls through to the default: 1 for a fence, otherwise
        // 2.3.
        return wallHeightOverride > 0 ? wallHeightOverride : isFence ? 1f : 2.3f;
    }

    public float GetWallThickness()
    {
        return wallThicknessOverride > 0 ? wallThicknessOverride : 0.15f;
    }

    public string GetModelPathWall(GridPoint gridPoint, string currentSuffix)
    {
        if (usesNumberRepetition)
        {
            // For non-negative coordinates this alternates 0 and 1 in a checkerboard. For example,
            // (3,4) sums to 7 and gives "Construction/" + name + "1" + suffix.
            int variation = (gridPoint.x + gridPoint.z) % 2;
            return "Construction/" + name + variation + currentSuffix;
        }
        else if (usesSymmetryRepetition)
        {
            return "Construction/" + name + currentSuffix;
        }
        else
        {
            return "Construction/" + name + currentSuffix;
        }
    }

    public float GetRotationAt(GridPoint gridPoint)
    {
        // Only walls that use symmetry repetition turn 180 degrees, and only on cells where x+z is
        // odd. Every other case gives 0.
        return (buildType == ConstructionBuildType.Wall && usesSymmetryRepetition) ? ((gridPoint.x + gridPoint.z) % 2) * 180 : 0f;
    }

    public string GetModelPathFloor(GridPoint gridPoint)
    {
        int variation = 0;
        bool isEvenX = gridPoint.x % 2 == 0;
        bool isEvenZ = gridPoint.z % 2 == 0;
        // In both mixed cases, variation is 1 when exactly one of x and z is even. For example,
        // (2,3) gives 1 and (2,4) gives 0.
        if (usesSymmetryRepetitionX && usesNumberRepetitionZ)
        {
            if (isEvenX) variation++;
            if (isEvenZ) variation++;
            variation %= 2;
        }
        else if (usesSymmetryRepetitionZ && usesNumberRepetitionX)
        {
            if (isEvenX) variation++;
            if (isEvenZ) variation++;
            variation %= 2;
        }
        else
        {
            // Otherwise variation is a 0–3 index: an even x adds 1 and an even z adds 2. For
            // example, (2,4) gives 3 and (1,4) gives 2.
            if (isEvenX) variation += 1;
            if (isEvenZ) variation += 2;
        }

        return "Construction/" + name + variation;
    }

    public Sprite GetSprite()
    {
        return Resources.Load<Sprite>("FurnitureIcons/" + name + "Icon");
    }
    public Sprite GetBigSprite()
    {
        return Resources.Load<Sprite>("FurnitureIcons/" + name + "IconBig");
    }

    public float GetHealth()
    {
        return 10;
    }

    public static int GetIngameCostCeil(int constructionCost, int parts = 1)
    {
        int ret = constructionCost * parts;
        // This is integer ceiling division by ten. For example, a cost of 15 with 3 parts gives
        // 45, then 4 plus 1, which is 5.
        return ret / 10 + ((ret % 10) > 0 ? 1 : 0);
    }
    public static int GetIngameCostFloor(int constructionCost, int parts = 1)
    {
        // Same scaling but rounded down, so 45 gives 4.
        return (constructionCost * parts) / 10;
    }

    public string GetResourceCostString(int parts)
    {
        return Helper.GetResourceCostString(this.GetResourceCosts().Select(x => new ResourceCost(x.resource, GetIngameCostCeil(x.cost, parts))).ToList());
    }

    /// <summary>
    /// A null cost array counts as free. The check uses the same rounded-up amount that Buy
    /// charges.
    /// </summary>
    public bool CanPlayerAfford(int parts)
    {
        if (costResources == null)
        {
            return true;
        }
        for (int i = 0; i < costResources.Length; i++)
        {
            if (GameState.Instance.GetResource(GameState.GetResourceByString(costResources[i])) < GetIngameCostCeil(costCounts[i], parts))
            {
                return false;
            }
        }
        return true;
    }

    public bool Buy(int parts)
    {
        // Unlike CanPlayerAfford, a null cost array makes Buy return false without charging
        // anything.
        if (costResources == null)
            return false;

        // Affordability is checked for every resource before any is deducted, so a failed purchase
        // changes nothing.
        if (!CanPlayerAfford(parts))
        {
            return false;
        }
        for (int i = 0; i < costResources.Length; i++)
        {
            GameState.Instance.AddResource(GameState.GetResourceByString(costResources[i]), -GetIngameCostCeil(costCounts[i], parts));
        }
        return true;
    }

    public string GetDisplayName()
    {
        return Localization.GetText(name);
    }

    public string GetDescriptionInGame()
    {
        return Localization.GetText(name + "Description");
    }

    /// <summary>
    /// Yields raw unscaled counts; GetResourceCostString applies the parts scaling and rounding
    /// itself.
    /// </summary>
    public IEnumerable<ResourceCost> GetResourceCosts()
    {
        for (int i = 0; i < costResources.Length; i++)
        {
            yield return new ResourceCost(GameState.GetResourceByString(costResources[i]), costCounts[i]);
        }
    }

    public IEnumerable<string> GetRequiredTech()
    {
        return this.requiredTech;
    }
}

public struct FencePost
{
    public GameObject gameObject;
    public ConstructionDescription desc;
    public FencePost(GameObject gameObject, ConstructionDescription desc)
    {
        this.gameObject = gameObject;
        this.desc = desc;
    }
}
