using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Retricts interaction to only be available if the specified resources are available
/// </summary>
[System.Serializable]
public class InteractionRestrictionResourceAvailable : InteractionRestriction
{
    /// <summary>
    /// Each amount is a minimum; equal stock counts as enough.
    /// </summary>
    private Dictionary<Resource, int> counts; // Types and amounts of resources that need to be available
    /// <summary>
    /// Only read when counts is non-empty.
    /// </summary>
    private bool and; // Relation of the resource information, and = All resources are needed, !and = only one resource of the list is needed

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="resource">Resource that is required</param>
    /// <param name="count">Count of resources that are required</param>
    public InteractionRestrictionResourceAvailable(Resource resource, int count)
    {
        // A single resource always uses the all-required rule.
        counts = new Dictionary<Resource, int>() { { resource, count } };
        and = true;
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="counts">Types and amounts of resources that need to be available</param>
    /// <param name="and">Relation of the resource information, and = All resources are needed, !and = only one resource of the list is needed</param>
    public InteractionRestrictionResourceAvailable(Dictionary<Resource, int> counts, bool and)
    {
        // The dictionary is stored as passed, not copied.
        this.counts = counts;
        this.and = and;
    }

    /// <summary>
    /// Returns the restriction status for the actor
    /// </summary>
    public override bool IsRestricted(Interactable interactable, Interaction interaction, HumanAI actor, bool issuedByAI, out string reason)
    {
        // An empty dictionary never restricts, in either mode.
        if (counts.Count > 0)
        {
            if (and)
            {
                // Stops at the first resource that is short, so the reason names only that one.
                foreach (KeyValuePair<Resource, int> required in counts)
                {
                    // For example, a requirement of 5 with 4 in stock blocks; 5 in stock passes.
                    if (GameState.Instance.GetResource(required.Key) < required.Value)
                    {
                        reason = Localization.GetText("notEnough") + " " + GameState.GetDisplayNameOfResource(required.Key);
                        return true;
                    }
                }
            }
            else if (!and)
            {
                // Blocks only when every listed resource is short; one sufficient resource is
                // enough to allow.
                if (counts.All(kvp => GameState.Instance.GetResource(kvp.Key) < kvp.Value))
                {
                    // The reason names the first dictionary entry, not necessarily the most useful
                    // one.
                    reason = Localization.GetText("notEnough") + " " + GameState.GetDisplayNameOfResource(counts.First().Key);
                    return true;
                }
            }
        }

        reason = "";
        return false;
    }
}
