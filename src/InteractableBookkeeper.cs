/*
 * Keeps a spatial index of interactables, keyed by the interactions they offer, so that an actor
 * can find nearby targets for an interaction. AddInteractions and AddInteractionWithFilter record
 * each interactable as data that holds a position and an owning faction.
 * UpdatePositionOfStaticInteractable and RemoveInteractions keep both the plain and the filtered
 * tables in step with that data. GetNearbyInteractables gathers the entries within range from the
 * plain table and from each matching filter. It returns them sorted coarsely into 50 distance
 * buckets.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class InteractableBookkeeper
{
    /// <summary>
    /// Each interactable's interactions map back to it in registeredInteractionsDict, so that
    /// removal and position updates can find every list that holds its data.
    /// </summary>
    private Dictionary<Interaction, List<InteractableData>> interactableDict = new Dictionary<Interaction, List<InteractableData>>();
    private Dictionary<Interactable, List<Interaction>> registeredInteractionsDict = new Dictionary<Interactable, List<Interaction>>();
    private Dictionary<InteractionWithFilter, List<InteractableData>> interactableFilterDict = new Dictionary<InteractionWithFilter, List<InteractableData>>();
    private Dictionary<Interactable, List<InteractionWithFilter>> registeredInteractionsFilteredDict = new Dictionary<Interactable, List<InteractionWithFilter>>();

    private static InteractableBookkeeper instance;
    public static InteractableBookkeeper Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new InteractableBookkeeper();
            }
            return instance;
        }
    }

    /// <summary>
    /// Replaces the shared instance with an empty one. Callers that still hold the old instance
    /// keep using the old tables.
    /// </summary>
    public static void Reset()
    {
        instance = new InteractableBookkeeper();
    }

    /// <summary>
    /// Overwrites any earlier interaction list stored for this interactable. Data captured here
    /// holds the position at the time of the call.
    /// </summary>
    public void AddInteractions(Interactable interactable)
    {
        var interactions = interactable.GetEverPossibleNotRegisteredInteractions();

        registeredInteractionsDict[interactable] = interactions;

        foreach (var interaction in interactions)
        {
            if (!interactableDict.ContainsKey(interaction))
                interactableDict[interaction] = new List<InteractableData>();

            interactableDict[interaction].Add(GetInteractableData(interactable));
        }
    }

    /// <summary>
    /// The interactable must have been passed to AddInteractions first, and its data must still be
    /// in each of those lists; otherwise the dictionary indexer or the -1 index throws.
    /// </summary>
    public void UpdatePositionOfStaticInteractable(Interactable interactable)
    {
        foreach (var interaction in registeredInteractionsDict[interactable])
        {
            var IndexOfData = interactableDict[interaction].FindIndex(x => x.interactable == interactable);
            var data = interactableDict[interaction][IndexOfData];
            data.SetPosition(interactable.GetWorldPosition());
            // Stores the updated element back at the same index, so the list holds the new
            // position.
            interactableDict[interaction][IndexOfData] = data;
        }

        // Filtered entries are optional, so a missing key is skipped here instead of throwing.
        if (registeredInteractionsFilteredDict.ContainsKey(interactable))
        {
            foreach (var interactionWithFilter in registeredInteractionsFilteredDict[interactable])
            {
                var filteredList = interactableFilterDict[interactionWithFilter];
                for (int i = 0; i < filteredList.Count; i++)
                {
                    if (filteredList[i].interactable != interactable)
                        continue;
                    var filteredData = filteredList[i];
                    filteredData.SetPosition(interactable.GetWorldPosition());
                    filteredList[i] = filteredData;
                }
            }
        }
    }

    /// <summary>
    /// Only furniture gets an owner faction. All other interactables have a null faction and are
    /// searched with the full distance.
    /// </summary>
    private InteractableData GetInteractableData(Interactable interactable)
    {
        Faction interactableFaction = null;

        if (interactable is FurnitureInteractable)
            interactableFaction = interactable.GetPrimaryHolder<Furniture>().faction;

        return new InteractableData(interactable, interactable.GetWorldPosition(), interactableFaction, interactable is HumanInteractable);
    }

    /// <summary>
    /// Safe to call for an interactable that was never registered, because an empty list and the
    /// key checks make it do nothing.
    /// </summary>
    public void RemoveInteractions(Interactable interactable)
    {
        if (interactable == null)
            return;

        var interactionList = registeredInteractionsDict.ContainsKey(interactable) ? registeredInteractionsDict[interactable] : new List<Interaction>();
        registeredInteractionsDict.Remove(interactable);

        foreach (var interaction in interactionList)
        {
            if (interactableDict.ContainsKey(interaction))
                interactableDict[interaction].RemoveAll(x => x.interactable == interactable);
        }

        if(registeredInteractionsFilteredDict.ContainsKey(interactable))
        {
            foreach (var interactionWithFilter in registeredInteractionsFilteredDict[interactable])
            {
                this.RemoveInteractionWithFilter(interactionWithFilter, interactable);
            }
            // The mapping is dropped only after each filter list has lost its entries.
            registeredInteractionsFilteredDict.Remove(interactable);
        }
    }

    /// <summary>
    /// A repeated call for the same pair adds a second data entry and a second mapping.
    /// </summary>
    public void AddInteractionWithFilter(InteractionWithFilter interaction, Interactable interactable)
    {
        if (!interactableFilterDict.ContainsKey(interaction))
            interactableFilterDict[interaction] = new List<InteractableData>();

        interactableFilterDict[interaction].Add(GetInteractableData(interactable));

        if (!registeredInteractionsFilteredDict.ContainsKey(interactable))
            registeredInteractionsFilteredDict[interactable] = new List<InteractionWithFilter>();
        registeredInteractionsFilteredDict[interactable].Add(interaction);
    }

    public void RemoveInteractionWithFilter(InteractionWithFilter interaction, Interactable interactable)
    {
        if (interactableFilterDict.ContainsKey(interaction))
            interactableFilterDict[interaction].RemoveAll(x => x.interactable == interactable);
    }

    /// <summary>
    /// An iterator, so none of the body runs until enumeration starts. It yields 50 lists, nearest
    /// bucket first, and entries within a bucket are not sorted.
    /// </summary>
    public IEnumerable<List<InteractableWithDist>> GetNearbyInteractables(
        Interaction interaction, List<InteractionRestriction> interactionRestrictions,
        Vector3 point, float distance, Faction actorFaction)
    {
        List<InteractionWithFilter> filteredInteractions = new List<InteractionWithFilter>();

        if(interactionRestrictions != null)
        {
            foreach(var rest in interactionRestrictions)
            {
                filteredInteractions.AddRange(rest.GetFilters().Select(x => new InteractionWithFilter(interaction, x)));
            }
        }

        // add a standard filter that is never restricted (has no restrictions -> all specified interactions can interact without restrictions)
        if (filteredInteractions.Count == 0)
            filteredInteractions.Add(new InteractionWithFilter(interaction, new InteractionFilter()));

        List<List<InteractableWithDist>> lists = new List<List<InteractableWithDist>>();

        // There is one bucket for each fiftieth of the allowed squared range, and indices 0 to 49
        // match the scale used in OrderInteractableDatas.
        for (int i = 0; i < 50; i++)
        {
            lists.Add(new List<InteractableWithDist>());
        }

        // Unfiltered entries are searched once. Each filter built from the restrictions then adds
        // its own entries, and these may repeat an interactable.
        if (interactableDict.ContainsKey(interaction))
            this.OrderInteractableDatas(interactableDict[interaction], lists, point, distance, actorFaction);

        foreach (var interactionWithFilter in filteredInteractions)
        {
            if (interactableFilterDict.ContainsKey(interactionWithFilter))
                this.OrderInteractableDatas(interactableFilterDict[interactionWithFilter], lists, point, distance, actorFaction);
        }

        foreach (var list in lists)
            yield return list;
    }

    /// <summary>
    /// Compares squared distances to avoid square roots. Targets owned by a faction other than the
    /// actor's must be within 30% of the distance.
    /// </summary>
    private void OrderInteractableDatas(List<InteractableData> data, List<List<InteractableWithDist>> lists, Vector3 point, float distance, Faction actorFaction)
    {
        var sqrDistance = distance * distance;
        var sqrOtherFactionDistance = distance * 0.3f * distance * 0.3f;

        for (int i = 0; i < data.Count; i++)
        {
            var targetFaction = data[i].ownerFaction;
            // Entries flagged dynamic read the live position. The others use the position stored
            // at registration or at the last update.
            var targetPos = data[i].@dynamic ? data[i].interactable.GetWorldPosition() : data[i].position;

            var isOtherFaction = targetFaction != null && targetFaction != actorFaction;
            var actualSqrDistance = (targetPos - point).sqrMagnitude;
            var maxSqrDist = isOtherFaction ? sqrOtherFactionDistance : sqrDistance;
            if (actualSqrDistance < maxSqrDist)
            {
                // Example: distance 10 gives a max of 100, and a same-faction target at squared
                // distance 50 gives 0.5 × 49.99 ≈ 24.99, so bucket 24. Because the ratio stays
                // below 1, the index never reaches 50.
                int index = Mathf.FloorToInt((actualSqrDistance / maxSqrDist) * 49.99f);

                lists[index].Add(new InteractableWithDist(data[i].interactable, actualSqrDistance));
            }
        }
    }
}
