using System;
using UnityEngine;

/// <summary>
/// Restricts characters with broken arms from taking actions that require the use of their arms
/// </summary>
[System.Serializable]
public class InteractionRestrictionCantWork : InteractionRestriction
{
    /// <summary>
    /// Returns the restriction status for the actor
    /// </summary>
    public override bool IsRestricted(Interactable interactable, Interaction interaction, HumanAI actor, bool issuedByAI, out string reason)
    {
        // Without a broken arm the actor is never restricted here and the reason stays empty.
        if (!actor.effectSet.HasEffect(Effect.Type.ArmBroken))
        {
            reason = "";
            return false;
        }

        reason = Localization.GetText("cantWorkBrokenArm");
        // Fighting is blocked too, not only work, while the arm is broken.
        return Interactable.IsWork(interaction) || Interactable.IsFighting(interaction);
    }
}
