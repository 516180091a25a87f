/*
 * Holds a human's carried resource counts with per-type caps: Beer up to 10, Water up to 5, edible
 * foods up to 10, and nothing else. Add and Fill respect those caps, Remove takes exact amounts,
 * and group resources are read or taken through their child resources.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HumanInventory
{
    private Dictionary<Resource, int> contents = new Dictionary<Resource, int>();

    private int GetMaxContents(Resource resource)
    {
        switch (resource)
        {
            case Resource.Beer:
                return 10;
            case Resource.Water:
                return 5;
            // Any other resource that is not a child of FoodEdible gets a cap of 0, which Add and
            // Fill treat as cannot be carried.
            default: 
                if (GameState.GetChildResources(Resource.FoodEdible).Contains(resource))
                {
                    return 10;
                }
                else
                {
                    return 0;
                }
        }
    }

    public void Fill(Resource resource)
    {
        int contents = GetMaxContents(resource);
        if (contents > 0)
        {
            this.contents[resource] = contents;
        }
    }

    public bool Add(Resource resource, int amount)
    {
        int maxAmount = GetMaxContents(resource);
        if (maxAmount == 0)
        {
            return false;
        }
        int currentAmount = 0;
        if (contents.ContainsKey(resource))
        {
            currentAmount = contents[resource];
        }

        // Overflow is clamped rather than rejected: holding 8 Beer and adding 5 stores 10 and
        // returns false.
        bool couldAddAll = currentAmount + amount <= maxAmount;
        contents[resource] = Mathf.Min(currentAmount + amount, maxAmount);

        return couldAddAll;
    }

    public bool Remove(Resource resource, int amount)
    {
        if (!contents.ContainsKey(resource))
        {
            return false;
        }
        // All or nothing: a request larger than the stored amount changes nothing.
        if (contents[resource] < amount)
        {
            return false;
        }

        contents[resource] -= amount;

        return true;
    }

    public bool RemoveOneAggregated(Resource resource, out Resource takenResource)
    {
        // Children are shuffled by a random sort key, so a different child type may be taken each
        // call; the first with at least one unit loses one.
        foreach (Resource resourceType in GameState.GetChildResources(resource).OrderBy(x => Random.Range(0f, 1f)))
        {
            if (contents.ContainsKey(resourceType) && contents[resourceType] >= 1)
            {
                contents[resourceType]--;
                takenResource = resourceType;
                return true;
            }
        }

        takenResource = Resource.None;
        return false;
    }

    public int GetCount(Resource resource)
    {
        // A resource with children counts as the recursive sum of its children; only leaves read
        // stored amounts.
        if (GameState.GetChildResources(resource) != null)
        {
            return GameState.GetChildResources(resource).Select(x => GetCount(x)).Sum();
        }
        else
        {
            if (contents.ContainsKey(resource))
            {
                return contents[resource];
            }
            else
            {
                return 0;
            }
        }
    }
}
