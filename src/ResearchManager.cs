/*
 * Tracks technology research: it builds technology descriptions from a "research" JSON resource,
 * notes on each which furniture, constructions and equipment require it, and keeps Crystal and
 * Scroll progress per technology. A lazily created singleton holds the descriptions, the progress
 * map and the one current research. AddResearch pours resources into the current research, capped
 * at its cost; once both costs are met it shows a message, logs an event, fires onTechUnlocked and
 * clears the current research. TrySetCurrentResearch accepts a technology only when all its
 * predecessors are researched. Serializable captures progress and current research, and
 * InitFromSerializable puts them back.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class ResearchManager
{
    [Serializable]
    public class Serializable
    {
        public Dictionary<string, Dictionary<Resource, int>> researchProgress;
        public string currentResearch;

        public Serializable(ResearchManager manager)
        {
            // Assigns the manager's own dictionary rather than a copy, so later progress changes
            // show through this snapshot.
            this.researchProgress = manager.researchProgress;
            this.currentResearch = manager.currentResearch;
        }
    }

    private static ResearchManager instance = null;
    /// <summary>
    /// Null means no technology is being researched, so AddResearch discards incoming resources.
    /// </summary>
    private string currentResearch = null;

    public Dictionary<string, TechnologyDescription> descriptions = new Dictionary<string, TechnologyDescription>();
    /// <summary>
    /// Keyed by the same names as descriptions, each entry holding a Crystal and a Scroll count.
    /// </summary>
    public Dictionary<string, Dictionary<Resource, int>> researchProgress = new Dictionary<string, Dictionary<Resource, int>>();

    public UnityEvent onTechUnlocked = new UnityEvent();

    public static ResearchManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ResearchManager();
            }
            return instance;
        }
    }

    /// <summary>
    /// Replaces the singleton, so all progress is lost and descriptions are loaded again.
    /// </summary>
    public static void ResetInstance()
    {
        instance = new ResearchManager();
    }

    private ResearchManager()
    {
        // Descriptions must be loaded first because the progress entries below are created from
        // their keys.
        LoadDescriptions();

        // Populate progress descriptions
        foreach (string technology in descriptions.Keys)
        {
            // Both keys are needed because IsResearched and AddResearch index them directly; a
            // technology whose costs are both zero therefore counts as researched from the start.
            researchProgress[technology] = new Dictionary<Resource, int>
            {
                {Resource.Crystal ,0 },
                {Resource.Scroll, 0 }
            };
        }

        currentResearch = null;
    }

    private void LoadDescriptions()
    {
        // Maps a technology name to every description requiring it; an object needing two
        // technologies is listed under both.
        var unlockedMap = new Dictionary<string, List<RequiredTechDescription>>();
        foreach (var furnitureDesc in FurnitureFactory.GetFurnitureDescriptions())
        {
            foreach (var tech in furnitureDesc.requiredTech)
            {
                if (!unlockedMap.ContainsKey(tech))
                {
                    unlockedMap[tech] = new List<RequiredTechDescription>();
                }
                unlockedMap[tech].Add(furnitureDesc);
            }
        }
        foreach (var constructionDesc in ConstructionDescription.GetDescriptions().Values)
        {
            foreach (var tech in constructionDesc.requiredTech)
            {
                if (!unlockedMap.ContainsKey(tech))
                {
                    unlockedMap[tech] = new List<RequiredTechDescription>();
                }
                unlockedMap[tech].Add(constructionDesc);
            }
        }
        foreach (var equipmentDesc in Equipment.GetDescriptions().Values)
        {
            foreach (var tech in equipmentDesc.requiredTech)
            {
                if (!unlockedMap.ContainsKey(tech))
                {
                    unlockedMap[tech] = new List<RequiredTechDescription>();
                }
                unlockedMap[tech].Add(equipmentDesc);
            }
        }

        // The JSON must be an object with a "technologies" array; without that key the indexer
        // below throws.
        string research = (Resources.Load("research") as TextAsset).text;
        Dictionary<string, List<TechnologyDescription>> techs =
            JsonConvert.DeserializeObject<Dictionary<string, List<TechnologyDescription>>>(research);
        foreach (TechnologyDescription description in techs["technologies"])
        {
            string unlockedStuff = Localization.GetText("nothingUnlocked");
            if (unlockedMap.ContainsKey(description.name))
            {
                unlockedStuff = Localization.GetText("unlockedObjects");
                // Distinct lists objects that share a display name only once.
                foreach (string stuff in unlockedMap[description.name].Select(x => x.GetDisplayName()).Distinct())
                {
                    unlockedStuff += "\n- " + stuff;
                }
            }
            description.unlockedStuffDescription = unlockedStuff;
            // A later entry with the same name overwrites an earlier one.
            descriptions[description.name] = description;
        }
    }

    public void AddResearch(Resource resource, int amount)
    {
        switch (resource)
        {
            case Resource.Crystal:
            case Resource.Scroll:
                if (currentResearch == null || !researchProgress.ContainsKey(currentResearch))
                {
                    return;
                }
                // Progress is capped at the cost: with cost 50, progress 45 and amount 10, the
                // stored value becomes 50, not 55.
                researchProgress[currentResearch][resource] =
                    Mathf.Min(researchProgress[currentResearch][resource] + amount,
                    descriptions[currentResearch].GetCost(resource));

                if (IsResearched(currentResearch))
                {
                    var nameInGame = descriptions[currentResearch].GetNameInGame();
                    var unlockedStuff = descriptions[currentResearch].unlockedStuffDescription;
                    var title = Helper.SubstituteText(Localization.GetText("messageTitle_TechUnlocked"),
                        new Dictionary<string, string> { { "techName", nameInGame } });
                    var text = Helper.SubstituteText(Localization.GetText("messageText_TechUnlocked"), new Dictionary<string, string>
                    {
                        { "techName", nameInGame },
                        { "unlockedStuff", unlockedStuff },
                    });
                    MessagePanel.ShowMessage(GameMessageType.TechnologyUnlocked,
                            null,
                            HelpMenu.Page.None,
                            title,
                            text);
                    GameStatsCollector.LogGameEvent("tech_unlocked", new Dictionary<string, object>
                    {
                        {"tech", currentResearch },
                    });

                    // Listeners run before currentResearch is cleared, so they can still read the
                    // finished technology through GetCurrentResearch.
                    onTechUnlocked.Invoke();
                    currentResearch = null;
                }
                break;
            default:
                // Any other resource throws here even when no research is selected.
                throw new Exception(resource.ToString() + " is not a research resource!");
        }
    }

    public bool IsResearched(string name)
    {
        if (name == null || !descriptions.ContainsKey(name))
        {
            return false;
        }
        // Expects a progress entry for every described name; a restored progress map lacking one
        // makes this indexer throw.
        return researchProgress[name][Resource.Crystal] >= descriptions[name].crystalCost &&
            researchProgress[name][Resource.Scroll] >= descriptions[name].scrollCost;
    }

    public void UnlockEverything()
    {
        foreach (var techName in researchProgress.Keys.ToList())
        {
            // 10000 is written without capping, so it unlocks each technology whose costs are at
            // most 10000; no message, event or clearing of currentResearch happens.
            researchProgress[techName][Resource.Crystal] = 10000;
            researchProgress[techName][Resource.Scroll] = 10000;
        }
    }

    public int GetCurrentResearchProgress()
    {
        if (currentResearch == null || !researchProgress.ContainsKey(currentResearch))
        {
            return -1;
        }

        // Returns the sum of both resource counts, or -1 when nothing is being researched.
        return researchProgress[currentResearch].Values.Sum();
    }

    /**
     * Gets the percantage of progress for the given technology name
     **/
    public float GetResearchProgressPercentage(string name)
    {
        if (name == null || !researchProgress.ContainsKey(name))
        {
            return -1;
        }

        // Returns a fraction, not a percentage: 30 crystals and 10 scrolls against costs of 60 and
        // 20 give 40 / 80 = 0.5.
        return (float)researchProgress[name].Values.Sum() / (descriptions[name].crystalCost + descriptions[name].scrollCost);
    }

    /**
     * Gets the percantage of progress for the given technology name and resource
     **/
    public float GetResearchProgressPercentage(string name, Resource resource)
    {
        if (name == null || !researchProgress.ContainsKey(name))
        {
            return -1;
        }

        // Same fraction for one resource: 15 of a cost of 20 gives 0.75.
        return ((float)researchProgress[name][resource] / (float)descriptions[name].GetCost(resource));
    }

    public bool IsResourceNecessaryForCurrentResearch(Resource resource)
    {
        if (currentResearch == null)
        {
            return false;
        }

        // True while that resource still falls short of the current research's cost, so it would
        // still be accepted.
        return researchProgress[currentResearch][resource] < GetCurrentResearchDescription().GetCost(resource);
    }

    public string GetCurrentResearch()
    {
        if (currentResearch == null || !descriptions.ContainsKey(currentResearch))
        {
            return null;
        }

        return descriptions[currentResearch].name;
    }

    public TechnologyDescription GetCurrentResearchDescription()
    {
        if (currentResearch == null || !descriptions.ContainsKey(currentResearch))
        {
            return null;
        }

        return descriptions[currentResearch];
    }

    public bool CanResearch(string name)
    {
        if (name == null || !descriptions.ContainsKey(name))
        {
            return false;
        }

        if (IsResearched(name))
        {
            return false;
        }

        // A technology with no predecessors passes this check, because All on an empty list is
        // true.
        return descriptions[name].predecessors.All(x => IsResearched(x));
    }

    public IEnumerable<string> GetResearchables()
    {
        // The query is lazy and is re-evaluated each time it is enumerated, so it reflects
        // progress at that moment.
        return descriptions.Keys.Where(x => CanResearch(x));
    }

    public bool IsAllUnlocked()
    {
        // With no descriptions both this and IsNoneUnlocked return true.
        return descriptions.All(x => IsResearched(x.Key));
    }

    public bool IsNoneUnlocked()
    {
        return descriptions.All(x => !IsResearched(x.Key));
    }

    public bool IsUnlocked(IEnumerable<string> names)
    {
        if (names == null)
        {
            return false;
        }
        // An empty list counts as unlocked, while null does not.
        return names.All(x => IsResearched(x));
    }

    public bool IsFurnitureOrConstructionUnlocked(string furnitureOrConstructionName)
    {
        // Furniture is checked before constructions; a name matching neither counts as unlocked.
        var f = FurnitureFactory.GetFurnitureDescription(furnitureOrConstructionName);
        if (f != null)
        {
            return IsUnlocked(f.requiredTech);
        }
        var c = ConstructionDescription.GetDescription(furnitureOrConstructionName);
        if (c != null)
        {
            return IsUnlocked(c.requiredTech);
        }
        return true;
    }

    public bool TrySetCurrentResearch(string name)
    {
        if (!CanResearch(name))
        {
            return false;
        }
        // Replaces any earlier choice; earlier progress stays in researchProgress, so returning to
        // it resumes where it left off.
        currentResearch = name;
        return true;
    }

    public int GetTotalSciencePoints()
    {
        // Counts every point spent across all technologies, finished or not.
        return researchProgress.Sum(x => x.Value.Values.Sum());
    }

    public void InitFromSerializable(Serializable serial)
    {
        // Replaces the progress map wholesale without checking it against descriptions;
        // currentResearch is restored as saved.
        researchProgress = serial.researchProgress;
        currentResearch = serial.currentResearch;
    }
}
