using System;
using UnityEngine;

/// <summary>
/// Restricts actors that are locked up from leaving their prison
/// </summary>
[System.Serializable]
public class InteractionRestrictionLockedUp : InteractionRestriction
{
    /// <summary>
    /// Returns the restriction status for the actor
    /// </summary>
    public override bool IsRestricted(Interactable interactable, Interaction interaction, HumanAI actor, bool issuedByAI, out string reason)
    {
        // Only a locked-up actor is checked; everyone else passes with an empty reason.
        if (!actor.IsLockedUp())
        {
            reason = "";
            return false;
        }

        reason = Localization.GetText("cantInteractIsLockedUp");
        // The reason is set even when the interaction is allowed, so callers must look at the
        // return value first.
        return !Interactable.CanDoWhileLockedUp(interaction, interactable, actor);
    }
}
