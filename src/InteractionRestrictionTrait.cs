using System;
using System.Collections.Generic;

/// <summary>
/// Restricts interaction of HumanAIs depending on if an actor has a certain trait
/// </summary>
[System.Serializable]
public class InteractionRestrictionTrait : InteractionRestriction
{
    /// <summary>
    /// Public fields, so they can be read or changed after construction.
    /// </summary>
    public TraitType trait; // The required or forbidden trait
    public bool traitForbidsInteraction; // Relation of the trait to the restriction, true = trait forbids interaction, false = trait required for interaction

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="trait">The required or forbidden trait</param>
    /// <param name="traitForbidsInteraction">Relation of the trait to the restriction, true = trait forbids interaction, false = trait required for interaction</param>
    public InteractionRestrictionTrait(TraitType trait, bool traitForbidsInteraction)
    {
        this.trait = trait;
        this.traitForbidsInteraction = traitForbidsInteraction;
    }

    /// <summary>
    /// Returns the restriction status for the actor
    /// </summary>
    public override bool IsRestricted(Interactable interactable, Interaction interaction, HumanAI actor, bool issuedByAI, out string reason)
    {
        // With the forbidding flag, having the trait blocks; otherwise lacking it blocks.
        if (traitForbidsInteraction)
        {
            // The trait title follows the actor's gender and is inserted into the "trait"
            // placeholder.
            reason = Helper.SubstituteText(Localization.GetText("forbiddenBecauseHasTrait"), new Dictionary<string, string> { { "trait", TraitSet.GetTraitTitle(trait, actor.gender) } });
            return actor.traitSet.HasTrait(trait);
        }
        else
        {
            // The reason is built on both branches even when the result is false.
            reason = Helper.SubstituteText(Localization.GetText("forbiddenBecauseNotHasTrait"), new Dictionary<string, string> { { "trait", TraitSet.GetTraitTitle(trait, actor.gender) } });
            return !actor.traitSet.HasTrait(trait);
        }
    }
}
