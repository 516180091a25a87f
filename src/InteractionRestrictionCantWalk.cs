using System;
using UnityEngine;

/// <summary>
/// Restricts characters with broken legs from taking actions that require walking
/// </summary>
[System.Serializable]
public class InteractionRestrictionCantWalk : InteractionRestriction
{
    /// <summary>
    /// Returns the restriction status for the actor
    /// </summary>
    public override bool IsRestricted(Interactable interactable, Interaction interaction, HumanAI actor, bool issuedByAI, out string reason)
    {
        // Actors without a broken leg pass with an empty reason, so the walking checks below are
        // never evaluated for them.
        if (!actor.effectSet.HasEffect(Effect.Type.LegBroken))
        {
            reason = "";
            return false;
        }

        reason = Localization.GetText("cantWalkBrokenLeg");
        // A walking interaction is blocked unless it may skip walking and the target lies within
        // one unit; squared distance is compared, so 0.9 units away gives 0.81 and passes.
        return Interactable.RequiresWalking(interaction) && (!Interactable.CanSkipWalking(interaction) || Vector3.SqrMagnitude(interactable.GetWorldPosition() - actor.GetPosition()) >= 1f);
    }
}
