using System;
using System.Collections.Generic;

/// <summary>
/// Place where humans take healing potions from the colony stock.
/// </summary>
[Serializable]
public class MedicalContainerModule : Module
{
    public override List<Interaction> GetEverPossibleNotRegisteredInteractions()
    {
        return new List<Interaction> { Interaction.TakeHealingPotion };
    }

    public override IEnumerable<InteractionRestricted> GetInteractions(HumanAI actor, bool issuedByAI, bool objectInteraction)
    {
        if (objectInteraction)
        {
            yield break;
        }
        yield return new InteractionRestricted(Interaction.TakeHealingPotion, new InteractionRestrictionResourceAvailable(Resource.HealingPotion, 1));
    }

    /// <summary>
    /// The potion itself is taken by the drinking human.
    /// </summary>
    public override bool Interact(Interaction interaction, HumanAI human)
    {
        return interaction == Interaction.TakeHealingPotion;
    }
}
