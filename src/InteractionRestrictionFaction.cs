using System;
using UnityEngine;

/// <summary>
/// Restricts characters to only interact with objects that belong belong to their faction
/// </summary>
[System.Serializable]
public class InteractionRestrictionFaction : InteractionRestriction
{
    /// <summary>
    /// Returns the restriction status for the actor
    /// </summary>
    public override bool IsRestricted(Interactable interactable, Interaction interaction, HumanAI actor, bool issuedByAI, out string reason)
    {
        // The human holder is tested before the furniture holder, so an interactable with both is
        // judged by the human's faction.
        if (interactable.GetPrimaryHolder<HumanAI>() != null) // Test if belongs to correct faction
        {
            reason = "Doesn't belong to correct faction";
            return actor.faction != interactable.GetPrimaryHolder<HumanAI>().faction;
        }
        else if (interactable.GetPrimaryHolder<Furniture>() != null)
        {
            reason = "Doesn't belong to correct faction";
            return actor.faction != interactable.GetPrimaryHolder<Furniture>().faction;
        }

        // An interactable with neither a human nor a furniture holder is always restricted, with
        // an empty reason.
        reason = "";
        return true;
    }
}
