/*
 * Holds the colony's stock of resources and equipment as a lazily created singleton, along with
 * the settings and an ID counter. Only atomic resources are stored as counts. Aggregated resources
 * such as FoodRaw or SimpleMeal map to member lists, so reading one sums its members and taking
 * from one draws from members in random order. Equipment counts live in a separate dictionary
 * keyed by name. CloudItem wraps either kind, so AddItem, GetItem and the price methods accept
 * both. SetGameState swaps in a whole instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Compares and hashes Resource keys by the enum's integer value.
/// </summary>
[Serializable]
public struct ResourceComparer : IEqualityComparer<Resource>
{
    public bool Equals(Resource x, Resource y)
    {
        return x == y;
    }

    public int GetHashCode(Resource obj)
    {
        return (int) obj;
    }
}

/// <summary>
/// Holds either a resource or an equipment name. The resource constructor leaves equipment null,
/// and the equipment constructor sets resource to None, so IsResource and IsEquipment tell which
/// constructor was used.
/// </summary>
[Serializable]
public struct CloudItem
{
    public Resource resource { get; private set; }
    public string equipment { get; private set; }

    public CloudItem(Resource resource)
    {
        this.resource = resource;
        this.equipment = null;
    }

    public CloudItem(string equipment)
    {
        this.equipment = equipment;
        this.resource = Resource.None;
    }

    public bool IsResource()
    {
        return resource != Resource.None;
    }

    public bool IsEquipment()
    {
        return equipment != null;
    }

    public string GetDisplayName()
    {
        // Anything that is not a resource is treated as equipment, so the name must be a key in
        // Equipment.GetDescriptions.
        if (IsResource())
        {
            return GameState.GetDisplayNameOfResource(resource);
        }
        else
        {
            return Equipment.GetDescriptions()[equipment].GetDisplayName();
        }
    }

    public string GetDescription()
    {
        if (IsResource())
        {
            return GameState.GetDescriptionOfResource(resource);
        }
        else
        {
            return Equipment.GetDescriptions()[equipment].GetLongDescriptionText();
        }
    }

    public override string ToString()
    {
        if (IsResource())
        {
            return resource.ToString();
        }
        else
        {
            return Equipment.GetDescriptions()[equipment].name;
        }
    }
}

/// <summary>
/// Class that keeps track of resources and equipment
/// </summary>
[Serializable]
public class GameState
{
    // CAREFUL: ADD SERIALIZATION FOR NEW VARIABLES
   
    static GameState instance;

    /// <summary>
    /// Keys are only the atomic resources seeded in ResetResources; aggregated resources are never
    /// stored.
    /// </summary>
    private Dictionary<Resource, int> resources;
    private Dictionary<string, int> equipments; // equipment name to amount. negative is hostile equipment

    public ColonySettings colonySettings;
    public WorldSettings worldSettings;
    /// <summary>
    /// IDs start at 1. Because the counter is an instance field, SetGameState replaces it along
    /// with everything else.
    /// </summary>
    private long nextID = 1;
    public bool creatingNewWorld = true;


    /// <summary>
    /// Maps each aggregated resource to its members. One resource can belong to several groups:
    /// Apple is in FoodRawEdible, FoodRaw and FoodEdible. No member list contains another
    /// aggregate.
    /// </summary>
    private static readonly Dictionary<Resource, List<Resource>> aggregatedResources = new Dictionary<Resource, List<Resource>>(new ResourceComparer()){
        {
            Resource.FoodRawEdible, new List<Resource>{
                Resource.Apple,
                Resource.Tomato,
                Resource.Pumpkin,
                Resource.Potato,
                Resource.Strawberry,
            }
        },
        {
            Resource.SimpleMeal, new List<Resource>{
                Resource.BakedApple,
                Resource.BakedPotato,
                Resource.BakedTomato
            }
        },
        {
            Resource.GoodMeal, new List<Resource>{
                Resource.PumpkinStew,
                Resource.PotatoSoup,
                Resource.FruitSalad,
            }
        },
        {
            Resource.BakedMeal, new List<Resource>{
                Resource.Bread,
                Resource.StrawberryCake,
                Resource.AppleStrudel,
            }
        },
        {
            Resource.HealingPlant, new List<Resource>{
                Resource.HealingPlantCultivated,
                Resource.HealingPlantWild
            }
        },
        {
            Resource.FoodRaw, new List<Resource>{
                Resource.Apple,
                Resource.Tomato,
                Resource.Pumpkin,
                Resource.Potato,
                Resource.Strawberry,
                Resource.Wheat,
            }
        },
        {
            Resource.FoodCooked, new List<Resource>{
                Resource.BakedApple,
                Resource.BakedPotato,
                Resource.BakedTomato,
                Resource.PumpkinStew,
                Resource.PotatoSoup,
                Resource.FruitSalad,
                Resource.Bread,
                Resource.StrawberryCake,
                Resource.AppleStrudel,
            }
        },
        {
            Resource.FoodEdible, new List<Resource>{
                Resource.Apple,
                Resource.Tomato,
                Resource.Pumpkin,
                Resource.Potato,
                Resource.Strawberry,
                Resource.BakedApple,
                Resource.BakedPotato,
                Resource.BakedTomato,
                Resource.PumpkinStew,
                Resource.PotatoSoup,
                Resource.FruitSalad,
                Resource.Bread,
                Resource.StrawberryCake,
                Resource.AppleStrudel,
            }
        }
    };

    private GameState()
    {
        ResetResources();

        colonySettings = new ColonySettings();
        worldSettings = new WorldSettings();
    }

    /// <summary>
    /// The first access builds a default instance, which runs ResetResources and reads
    /// WorldSettings.createGameSettings for the starting food.
    /// </summary>
    public static GameState Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameState();
            }
            return instance;
        }
    }

    /// <summary>
    /// Passing null resets to a fresh default state instead of leaving the instance null.
    /// </summary>
    public static void SetGameState(GameState gameState)
    {
        if (gameState == null)
        {
            instance = new GameState();
            return;
        }

        instance = gameState;
    }

    public long GetNextID()
    {
        // Post-increment returns the current value before advancing, so the first call gives 1 and
        // the next gives 2.
        return nextID++;
    }

    private GameMode _gameMode = GameMode.People;
    public GameMode gameMode
    {
        get
        {
            return _gameMode;
        }
        set
        {
            _gameMode = value;
        }
    }


    // Overloads
    public bool AddResource(Resource resource, int amount)
    {
        Resource specificResourceTaken = Resource.None;
        return AddResource(resource, amount, out specificResourceTaken);
    }

    /// <summary>
    /// Returns false and changes nothing when a removal exceeds the stock. specificResourceTaken
    /// reports the atomic resource drawn last when an aggregate is taken.
    /// </summary>
    public bool AddResource(Resource resource, int amount, out Resource specificResourceTaken)
    {
        specificResourceTaken = resource;

        // For an aggregate, GetResource sums the members, so taking 5 FoodRaw is allowed with 3
        // apples and 4 wheat in stock.
        if (amount < 0 && GetResource(resource) + amount < 0)
        {
            return false; // not enough resources to be added
        }

        if (amount > 0)
        {
            // Aggregates can only be taken from, never added to.
            if(aggregatedResources.ContainsKey(resource))
            {
                throw new System.Exception("Can't add combined resource " + resource.ToString());
            }

            // Only resources seeded in ResetResources can be added; for any other key, the
            // dictionary indexer throws KeyNotFoundException.
            resources[resource] += amount;
            specificResourceTaken = resource;
        }
        else if (aggregatedResources.ContainsKey(resource))
        {
            System.Random rand = new System.Random();

            // Members are visited in random order. The first member holding enough covers the
            // remainder and ends the loop; any member before it is emptied and shrinks the need.
            // Example: taking 5 FoodRaw with apples 3 and wheat 4, visiting apples first, empties
            // the apples, leaves -2, then takes 2 wheat and reports Wheat.
            foreach(Resource child in aggregatedResources[resource].OrderBy(x => rand.Next()))
            {
                if(GetResource(child) >= -amount)
                {
                    AddResource(child, amount);
                    specificResourceTaken = child;
                    amount -= amount;
                    break;
                }
                else
                {
                    int stockHere = GetResource(child);
                    AddResource(child, -stockHere);
                    amount += stockHere;
                }
            }
        }
        else
        {
            // Plain removal from an atomic resource, or an amount of zero.
            resources[resource] += amount;
        }
        // Has resource run out
        CheckResourceCount(resource);

        return true;
    }

    public bool AddItem(CloudItem item, int amount)
    {
        if(item.IsResource())
        {
            return AddResource(item.resource, amount);
        }
        else
        {
            return AddEquipment(item.equipment, amount);
        }
    }

    public int GetItem(CloudItem item)
    {
        if(item.IsResource())
        {
            return GetResource(item.resource);
        }
        else
        {
            return GetEquipment(item.equipment);
        }
    }

    /// <summary>
    /// Returns -1 for a resource that is neither stored nor aggregated, which separates unknown
    /// resources from an empty stock of 0. Aggregates recurse into their members.
    /// </summary>
    public int GetResource(Resource resource)
    {
        if (resources.ContainsKey(resource))
        {
            return resources[resource];
        }
        else if(aggregatedResources.ContainsKey(resource))
        {
            int resourceSum = 0;
            foreach(Resource r in aggregatedResources[resource])
            {
                resourceSum += GetResource(r);
            }
            return resourceSum;
        }
        return -1;
    }

    public bool AddEquipment(string equipment, int amount)
    {
        // Entries are created on the first add, and adding zero creates an entry holding 0.
        if (amount >= 0)
        {
            if (!equipments.ContainsKey(equipment))
            {
                equipments[equipment] = amount;
            }
            else
            {
                equipments[equipment] += amount;
            }
            return true;
        }
        else // negative - take away an inventory
        {
            if (!equipments.ContainsKey(equipment))
            {
                return false;
            }

            // amount is negative here, so stock is compared to the amount being taken.
            if (equipments[equipment] < -amount)
            {
                return false;
            }

            equipments[equipment] += amount;
            return true;
        }
    }

    public int GetEquipment(string equipment)
    {
        if (!equipments.ContainsKey(equipment))
        {
            return 0;
        }
        return equipments[equipment];
    }

    /// <summary>
    /// Lists only names with a positive count, which leaves out zero entries and the negative
    /// hostile counts.
    /// </summary>
    public IEnumerable<string> GetEquipmentKeys()
    {
        return equipments
            .Where(x => x.Value > 0)
            .Select(x => x.Key);
    }

    public void CheckResourceCount(Resource resource, bool message = true)
    {
        if(resource == Resource.FoodCooked || resource == Resource.FoodRaw || resource == Resource.FoodRawEdible
            || IsResourcePartOf(resource, Resource.FoodRaw)
            || IsResourcePartOf(resource, Resource.FoodCooked))
        {
            // Runs after every AddResource call that passes the stock check. Food is raw plus
            // cooked, so wheat counts here. The low warning fires below 5 per colonist; for
            // example, 3 colonists warn below 15. This needs the WorldScripts-tagged object with a
            // HumanManager.
            int foodCount = GetResource(Resource.FoodRaw) + GetResource(Resource.FoodCooked);
            if (foodCount == 0)
            {
                NotificationPanel.ShowNotification(NotificationMessage.NoFood);
            }
            else if (foodCount < 5 * GameObject.FindWithTag("WorldScripts").GetComponent<HumanManager>().GetColonistCount()) // counts all colonists
            {
                NotificationPanel.ShowNotification(NotificationMessage.LowFood);
            }
        }
        
    }

    /// <summary>
    /// Keys are copied to a list first so the dictionary is not changed while its key collection is
    /// being enumerated.
    /// </summary>
    public void ClearResources()
    {
        foreach (Resource resource in resources.Keys.ToList())
        {
            resources[resource] = 0;
        }
    }

    /// <summary>
    /// Builds fresh dictionaries: equipment starts empty and resources are reseeded with the values
    /// below.
    /// </summary>
    public void ResetResources()
    {
        // do not clear dictionary - that would lead to null reference exc

        equipments = new Dictionary<string, int>();
        resources = new Dictionary<Resource,int>(new ResourceComparer());

        // initialyze values
        resources[Resource.Apple] = 0;
        resources[Resource.Tomato] = 0;
        resources[Resource.Pumpkin] = 0;
        resources[Resource.Potato] = 0;
        resources[Resource.Strawberry] = 0;
        resources[Resource.Wheat] = 0;
        resources[Resource.BakedApple] = 0;
        resources[Resource.BakedPotato] = 0;
        resources[Resource.BakedTomato] = 0;
        resources[Resource.PumpkinStew] = 0;
        resources[Resource.PotatoSoup] = 0;
        resources[Resource.FruitSalad] = 0;
        resources[Resource.Bread] = 0;
        resources[Resource.StrawberryCake] = 0;
        resources[Resource.AppleStrudel] = 0;
        // Non-food starting stock is the same at every difficulty; only the fruit and vegetable
        // amounts vary.
        resources[Resource.Wood] = 130;
        resources[Resource.IronOre] = 0;
        resources[Resource.Stone] = 0;

        resources[Resource.HealingPlantWild] = 14;
        resources[Resource.HealingPlantCultivated] = 0;

        resources[Resource.HealingPotion] = 3;
        resources[Resource.Medicine] = 5;
        resources[Resource.Cotton] = 20;

        // trade excl
        resources[Resource.Crystal] = 0;
        resources[Resource.Scroll] = 0;

        resources[Resource.Coins] = 0;

        resources[Resource.Beer] = 0;

        // Difficulty 0 is the most generous and 2 the leanest. Any other value, or no create-game
        // settings, gives 20 each of apples, tomatoes and potatoes.
        if (WorldSettings.createGameSettings != null)
        {
            switch (WorldSettings.createGameSettings.difficulty)
            {
                case 0:
                    resources[Resource.Apple] = 30;
                    resources[Resource.Tomato] = 30;
                    resources[Resource.Potato] = 30;

                    resources[Resource.Pumpkin] = 10;
                    resources[Resource.Strawberry] = 10;
                    break;
                case 1:
                    resources[Resource.Apple] = 15;
                    resources[Resource.Tomato] = 15;
                    resources[Resource.Potato] = 10;
                    break;
                case 2:
                    resources[Resource.Apple] = 0;
                    resources[Resource.Tomato] = 5;
                    resources[Resource.Potato] = 5;
                    break;
                default:
                    resources[Resource.Apple] = 20;
                    resources[Resource.Tomato] = 20;
                    resources[Resource.Potato] = 20;
                    break;
            }
        }
        else // difficulty not set - probably loading game
        {
            resources[Resource.Apple] = 20;
            resources[Resource.Tomato] = 20;
            resources[Resource.Potato] = 20;
        }
    }

    /// <summary>
    /// Adds 100 of every stored resource except the individual meals, and one of each known
    /// equipment. The ContainsKey test skips aggregates, which AddResource would reject.
    /// </summary>
    public void CheatResources()
    {
        var toSkip = new List<Resource>();
        toSkip.AddRange(aggregatedResources[Resource.SimpleMeal]);
        toSkip.AddRange(aggregatedResources[Resource.GoodMeal]);
        toSkip.AddRange(aggregatedResources[Resource.BakedMeal]);

        foreach(Resource r in System.Enum.GetValues(typeof(Resource)))
        {
            if(resources.ContainsKey(r) && !toSkip.Contains(r))
            {
                AddResource(r, 100);
            }
        }

        foreach (string equipment in Equipment.GetDescriptions().Keys)
        {
            AddEquipment(equipment, 1);
        }
    }

    /// <summary>
    /// Checks only direct membership in the named group, and returns false when the second argument
    /// is not an aggregate.
    /// </summary>
    public static bool IsResourcePartOf(Resource resource, Resource aggregatedResource)
    {
        if(!aggregatedResources.ContainsKey(aggregatedResource))
        {
            return false;
        }

        return aggregatedResources[aggregatedResource].Contains(resource);
    }

    public static Resource GetResourceByString(string name)
    {
        return Helper.GetEnumFromString(name, Resource.None);
    }

    public static string GetDisplayNameOfResource(Resource resource)
    {
        return Localization.GetText("resourceName_" + resource.ToString());
    }

    public static string GetDescriptionOfResource(Resource resource)
    {
        return Localization.GetText("resourceDescription_" + resource.ToString());
    }

    // Method will return null for atomic resource, or a resource with no component childs
    public static List<Resource> GetChildResources(Resource resource)
    {
        // Nested groups are flattened recursively. With the current table no member is itself an
        // aggregate, so the result is a copy of the member list.
        if(!aggregatedResources.ContainsKey(resource))
        {
            return null;
        }

        var res = new List<Resource>();
        foreach(Resource child in aggregatedResources[resource])
        {
            if(aggregatedResources.ContainsKey(child))
            {
                res.AddRange(GetChildResources(child));
            }
            else
            {
                res.Add(child);
            }
        }

        return res;
    }

    /// <summary>
    /// Returns the first group that lists the resource in dictionary enumeration order. Apple is in
    /// three groups, so which group is returned depends on that order.
    /// </summary>
    public static Resource GetAggregatedResource(Resource childResource)
    {
        foreach(var kvp in aggregatedResources)
        {
            if(kvp.Value.Contains(childResource))
            {
                return kvp.Key;
            }
        }

        return Resource.None;
    }

    public static int GetTradePriceOfItem(CloudItem item, bool buy)
    {
        int priceBase = GetDefaultPriceOfItem(item);
        // Buying costs 1.5 times the base price, rounded with Mathf.RoundToInt, which rounds .5 to
        // even. An apple at 2 buys for 3, wheat at 5 gives 7.5 and buys for 8, and a healing plant
        // at 15 gives 22.5 and buys for 22.
        return Mathf.RoundToInt (priceBase * (buy ? 1.5f : 1f));
    }

    public static int GetDefaultPriceOfItem(CloudItem item)
    {
        if(item.IsResource())
        {
            switch(item.resource)
            {
                case Resource.Apple:
                    return 2;
                case Resource.Tomato:
                    return 2;
                case Resource.Pumpkin:
                    return 4;
                case Resource.Potato:
                    return 2;
                case Resource.Strawberry:
                    return 4;

                case Resource.Wheat:
                    return 5;

                case Resource.BakedApple:
                    return 6;
                case Resource.BakedPotato:
                    return 6;
                case Resource.BakedTomato:
                    return 6;
                case Resource.PumpkinStew:
                    return 10;
                case Resource.PotatoSoup:
                    return 10;
                case Resource.FruitSalad:
                    return 10;
                case Resource.Bread:
                    return 15;
                case Resource.StrawberryCake:
                    return 20;
                case Resource.AppleStrudel:
                    return 20;

                case Resource.HealingPlantCultivated:
                    return 15;
                case Resource.HealingPlantWild:
                    return 15;
                case Resource.HealingPotion:
                    return 100;
                case Resource.Medicine:
                    return 50;

                case Resource.IronOre:
                    return 5;
                case Resource.Stone:
                    return 1;
                case Resource.Wood:
                    return 1;
                case Resource.Cotton:
                    return 3;

                case Resource.Crystal:
                    return 8;
                case Resource.Scroll:
                    return 100;

                case Resource.Beer:
                    return 15;
            }
        }
        else
        {
            return Equipment.GetDescriptions()[item.equipment].defaultPrice;
        }

        // A resource with no listed price, including aggregates and Resource.None, is priced 0.
        return 0;
    }
}
