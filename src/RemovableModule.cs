/*
 * Makes a furniture removable: it always offers Remove without restrictions, and handling that
 * interaction destroys the parent furniture and reports success.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class RemovableModule : Module
{
    public override bool Interact(Interaction interaction, HumanAI human)
    {
        if (interaction == Interaction.Remove)
        {
            this.parent.Destroy();
            return true;
        }

        // Any other interaction is declined.
        return false;
    }

    public override List<Interaction> GetEverPossibleNotRegisteredInteractions()
    {
        return new List<Interaction>() { Interaction.Remove };
    }

    public override IEnumerable<InteractionRestricted> GetInteractions(HumanAI actor, bool issuedByAI, bool objectInteraction)
    {
        yield return new InteractionRestricted(Interaction.Remove);
    }
}
