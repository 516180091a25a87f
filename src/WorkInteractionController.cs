/*
 * Finds work for colonists who work automatically by trying their profession's interactions in
 * random order and proposing the first with a valid target within 40 units, at priority 50.
 * Farming goes first when food is short, and crafting goes first for scholars when crystals are
 * plentiful; otherwise all interactions compete equally.
 */
using System;
using System.Linq;
using UnityEngine;

public class WorkInteractionController : InteractionController
{
    public InteractionInfo GetInteractionProposal(HumanAI human)
    {
        // Locked-up, lazy, non-colony, non-automatic and combat humans get no work proposal.
        if(human.IsLockedUp() || !human.WillWorkAutomatically() || human.IsLazy() || human.faction.GetFactionType() != FactionType.Colony || human.controlMode == ControlMode.Combat)
            return null;

        System.Random shuffle = new System.Random();

        var interactions = human.profession.GetInteractions(human);

        // Food is short when raw plus cooked stock is below five per colonist, e.g. under 20 for 4
        // colonists.
        if(GameState.Instance.GetResource(Resource.FoodRaw) + GameState.Instance.GetResource(Resource.FoodCooked) < GameObject.FindWithTag("WorldScripts").GetComponent<HumanManager>().GetColonistCount() * 5)
        {
            var farmingInteractions = interactions.Where(x => IsPriorityFarmingInteraction(x)).ToList();

            // Ordering the indices by random keys visits every interaction once, in shuffled
            // order.
            foreach(int iteration in Enumerable.Range(0, farmingInteractions.Count).OrderBy(x => shuffle.Next()))
            {
                var interactionProposal = CheckInteraction(farmingInteractions[iteration], human);
                if(interactionProposal != null)
                    return interactionProposal;
            }
        }

        // Scholars try Produce first when more than 20 crystals are stocked.
        if(GameState.Instance.GetResource(Resource.Crystal) > 20 && human.profession.type == ProfessionType.Scholar)
        {
            var craftingInteractions = interactions.Where(x => x.interaction == Interaction.Produce).ToList();

            foreach(int iteration in Enumerable.Range(0, craftingInteractions.Count).OrderBy(x => shuffle.Next()))
            {
                var interactionProposal = CheckInteraction(craftingInteractions[iteration], human);
                if(interactionProposal != null)
                    return interactionProposal;
            }
        }        

        // Fallback over all interactions, including any already tried above.
        foreach(int iteration in Enumerable.Range(0, interactions.Count).OrderBy(x => shuffle.Next()))
        {
            var interactionProposal = CheckInteraction(interactions[iteration], human);
            if(interactionProposal != null)
                return interactionProposal;
        }

        return null;
    }

    private InteractionInfo CheckInteraction(InteractionRestricted interactionRestricted, HumanAI human)
    {
        var interactable = human.SearchForInteractableWithInteraction(interactionRestricted.interaction, 40, interactionRestricted.restrictions);

        if(interactable != null && interactable.IsValid())
            return new InteractionInfo(interactionRestricted.interaction, interactable, interactionRestricted.restrictions, true, 50);
        return null;
    }

    /// <summary>
    /// Counts only sowing or gathering whose first resource restriction lists a resource belonging
    /// to raw food.
    /// </summary>
    private bool IsPriorityFarmingInteraction(InteractionRestricted interaction)
    {
        if(interaction.restrictions == null)
            return false;

        var interactionRestrictionResource = interaction.restrictions.Where(x => x is InteractionRestrictionResource).FirstOrDefault() as InteractionRestrictionResource;

        bool resourceRawFood = interactionRestrictionResource != null && interactionRestrictionResource.GetResources().Any(x => GameState.IsResourcePartOf(x, Resource.FoodRaw));
        return (interaction.interaction == Interaction.Sow || interaction.interaction == Interaction.GatherResource) && resourceRawFood;
    }

    public void InteractionControllerUpdate()
    {
        
    }

    public void PlayerAbortedInteraction(Interaction interaction)
    {
        
    }
}
