/*
 * Proposes interactions for basic needs in a fixed order: eating, then sleeping, then taking a
 * healing potion, returning the first one that finds a target. When the player aborts one of
 * these, PlayerAbortedInteraction blocks that need for 80 s, and InteractionControllerUpdate
 * counts the blocks down to zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class NeedsInteractionController : InteractionController
{
    float eatForbiddenTimer;
    float sleepForbiddenTimer;
    float healingPotionForbiddenTimer;

    public void InteractionControllerUpdate()
    {
        // Clamped at zero because the proposal checks compare against exactly 0.
        eatForbiddenTimer = Mathf.Max(eatForbiddenTimer - Time.deltaTime, 0);
        sleepForbiddenTimer = Mathf.Max(sleepForbiddenTimer - Time.deltaTime, 0);
        healingPotionForbiddenTimer = Mathf.Max(healingPotionForbiddenTimer - Time.deltaTime, 0);
    }

    public InteractionInfo GetInteractionProposal(HumanAI human)
    {
        // Eat
        if(human.hunger < 0.2f && (human.faction.GetFactionType() != FactionType.Colony || GameState.Instance.GetResource(Resource.FoodRawEdible) + GameState.Instance.GetResource(Resource.FoodCooked) >= human.GetNecessaryFoodAmount()))
        {
            // Eating needs hunger below 0.2. Colonists also need combined edible raw and cooked
            // colony stock of at least their necessary food amount; other factions need no stock.
            if(eatForbiddenTimer == 0 && !human.IsLockedUp())
            {
                Interactable interactable;
                // Colonists pick the best of all eating spots within 90 units by their food
                // expectations; others take a single search result within 50.
                if(human.faction.GetFactionType() == FactionType.Colony)
                    interactable = human.expectations.foodExpectation.SelectBestFoodContainer(human.SearchForInteractablesWithInteraction(Interaction.Eat, 90), human);
                else                
                    interactable = human.SearchForInteractableWithInteraction(Interaction.Eat, 50);
                

                if(interactable != null && interactable.IsValid())
                    return new InteractionInfo(Interaction.Eat, interactable, null, true, 83, true, true, false);
            }
        }

        // Sleep
        bool shouldSleep = human.energy < 0.15 || (human.energy < 0.5f && !DayTimeController.IsDay() && !human.IsPartying());
        // Sleep is due below 0.15 energy at any time, or below 0.5 at night when not partying, and
        // only in civilian mode.
        if(human.controlMode == ControlMode.Civilian && shouldSleep && sleepForbiddenTimer == 0)
        {
            Interactable interactableToSleepIn = null;
            if(!human.IsLockedUp())
            {
                // The owned bed wins if it offers Sleep and seems reachable; otherwise a
                // same-faction bed is searched, with a further restriction for humans who can't
                // walk.
                if(human.GetOwnedStuff(OwnershipCategory.Bed) != null && human.GetOwnedStuff(OwnershipCategory.Bed).parent.GetInteractable().GetPossibleInteractions(human, true).Contains(Interaction.Sleep) && human.humanNavigation.IsInteractableProbablyReachable(human.GetOwnedStuff(OwnershipCategory.Bed).parent.GetID()))
                    interactableToSleepIn = human.GetOwnedStuff(OwnershipCategory.Bed).parent.GetInteractable();
                else
                {
                    var restrictions = new List<InteractionRestriction>() { new InteractionRestrictionFaction() };
                    if(!human.CanWalk())
                        restrictions.Add(new InteractionRestrictionCantWalk());                    

                    interactableToSleepIn = human.SearchForInteractableWithInteraction(Interaction.Sleep, 50, restrictions);
                }
            }

            // When sleep is due this always returns. With no valid bed, including every locked-up
            // case, the human sleeps on the ground at priority 90, above the bed's 80, and the
            // potion check below is not reached.
            if(interactableToSleepIn != null && interactableToSleepIn.IsValid())
                return new InteractionInfo(Interaction.Sleep, interactableToSleepIn, null, true, 80, true, true, false);
            else
                return new InteractionInfo(Interaction.SleepOnGround, new WorldTarget(human.GetPosition()), null, true, 90, true, true, false);
        }

        // HealPotion
        if(human.health / human.maxHealth < 0.7f && !human.effectSet.HasEffect(Effect.Type.HealingPotion) && healingPotionForbiddenTimer == 0 && GameState.Instance.GetResource(Resource.HealingPotion) > 0 && !human.IsLockedUp())
        {
            // A potion needs health below 70%, no potion effect running, stock available and the
            // human not locked up; e.g. 60 of 100 health qualifies.
            Interactable interactable = human.SearchForInteractableWithInteraction(Interaction.TakeHealingPotion, 60);
            if(interactable != null && interactable.IsValid())
                return new InteractionInfo(Interaction.TakeHealingPotion, interactable, null, true, 82, true, true, false);
        }


        return null;
    }

    public void PlayerAbortedInteraction(Interaction interaction)
    {
        // Sleep on the ground and sleep until healthy share the sleep block.
        switch(interaction)
        {
            case Interaction.Eat:
                eatForbiddenTimer = 80; break;
            case Interaction.Sleep:
            case Interaction.SleepUntilHealthy:
            case Interaction.SleepOnGround:
                sleepForbiddenTimer = 80; break;
            case Interaction.TakeHealingPotion:
                healingPotionForbiddenTimer = 80; break;
        }
    }

}
