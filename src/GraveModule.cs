/*
 * Holds one dead human: while empty it offers Bury as an object interaction, burying fills it, and
 * the filled state is saved and restored.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Grave for one body: a carried dead human is buried here as an object interaction.
/// </summary>
[Serializable]
public class GraveModule : Module
{
    private bool occupied;

    public override IEnumerable<InteractionRestricted> GetInteractions(HumanAI actor, bool issuedByAI, bool objectInteraction)
    {
        // Bury is offered only for object interactions, and no longer once the grave is filled.
        if (objectInteraction && !occupied)
        {
            yield return new InteractionRestricted(Interaction.Bury);
        }
    }

    public override bool ObjectInteract(Interaction interaction, Interactable objectInteractable)
    {
        HumanAI body = objectInteractable.GetPrimaryHolder<HumanAI>();
        // Only a dead holder of a Bury interaction on an empty grave is buried; otherwise nothing
        // changes.
        if (interaction != Interaction.Bury || occupied || body == null || body.alive)
        {
            return false;
        }
        body.SetIsBuried();
        occupied = true;
        return true;
    }

    public override Module.Serializable GetModuleSerializable()
    {
        return new Serializable { name = name, occupied = occupied };
    }

    public override void InitWithModuleSerializable(Module.Serializable serial)
    {
        // Other serializable types leave occupied unchanged.
        if (serial is Serializable)
        {
            occupied = ((Serializable)serial).occupied;
        }
    }

    [Serializable]
    public class Serializable : Module.Serializable
    {
        public bool occupied;
    }
}
