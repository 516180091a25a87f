/*
 * Makes a furniture a place to sleep. Start creates a sleepPoint child at the configured local
 * position and rotation. Actors are offered Sleep, plus SleepUntilHealthy when they are not fully
 * healthy, and CarryToBed is offered as an object interaction. Sleeping adds a SleepingInBed
 * health effect; carrying gives the carried human a task to sleep here until healthy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SleepModule : Module
{
    public float[] position = new float[3];
    public float[] rotation = new float[3];

    public GameObject sleepPoint;

    public bool isBed;

    public override void Start()
    {
        var pos = new Vector3(this.position[0], this.position[1], this.position[2]);
        var rot = Quaternion.Euler(this.rotation[0], this.rotation[1], this.rotation[2]);

        sleepPoint = new GameObject("sleepPoint");
        sleepPoint.transform.SetParent(parent.GetTransform());
        sleepPoint.transform.localPosition = pos;
        sleepPoint.transform.localRotation = rot;
    }


    public override List<Interaction> GetEverPossibleNotRegisteredInteractions()
    {
        return new List<Interaction>() { Interaction.Sleep, Interaction.SleepUntilHealthy, Interaction.CarryToBed };
    }

    public override IEnumerable<InteractionRestricted> GetInteractions(HumanAI actor, bool issuedByAI, bool objectInteraction)
    {
        if (objectInteraction)
        {
            // Object interactions offer only CarryToBed.
            yield return new InteractionRestricted(Interaction.CarryToBed, new InteractionRestrictionFaction());
            yield break;
        }

        // Enemies get nothing from a furniture with an enemy home module.
        if (actor.faction.GetFactionType() == FactionType.Goblins && parent.GetModule<EnemyHomeModule>() != null)
        {
            yield break;
        }

        // issued by AI, should only be used if not owned by someone else
        if (issuedByAI)
        {
            OwnershipModule own = parent.GetModule<OwnershipModule>();
            // Only AI-issued choices respect ownership: an unowned bed or the actor's own bed is
            // allowed, and player orders skip this check.
            if (own != null && own.owner != null && own.owner != actor)
            {
                yield break;
            }
        }

        yield return new InteractionRestricted(Interaction.Sleep);

        if (!actor.IsFullyHealthy())
        {
            yield return new InteractionRestricted(Interaction.SleepUntilHealthy);
        }
    }

    public override bool Interact(Interaction interaction, HumanAI human)
    {
        // Any interaction accepted by Interactable.IsSleeping adds the effect to the sleeper.
        if (Interactable.IsSleeping(interaction))
        {
            human.effectSet.AddEffect(new HealthEffect(Effect.Type.SleepingInBed), human);
            return true;
        }

        return false;
    }

    public override bool ObjectInteract(Interaction interaction, Interactable objectInteractable)
    {
        if (interaction != Interaction.CarryToBed)
        {
            return false;
        }

        // The HumanAI returned by the object's GetPrimaryHolder is given a SleepUntilHealthy task
        // aimed at this furniture's interactable.
        objectInteractable.GetPrimaryHolder<HumanAI>().SetCurrentTask(new InteractionInfo(Interaction.SleepUntilHealthy, this.parent.GetInteractable(), null, true, 80));

        return true;
    }
}
