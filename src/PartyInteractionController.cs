/*
 * While a human is partying, picks one of several party activities at random each time a proposal
 * is requested, all at priority 70 and searched around the party position.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

public class PartyInteractionController : InteractionController
{
    public IncidentManager incidentManager;

    public PartyInteractionController()
    {
        // Finds the IncidentManager on the object tagged WorldScripts once, at construction.
        incidentManager = GameObject.FindWithTag("WorldScripts").GetComponent<IncidentManager>();
    }

    public InteractionInfo GetInteractionProposal(HumanAI human)
    {
        if(!human.IsPartying())
            return null;

        // Uses the first running party event.
        var partyPosition = (incidentManager.currentEvents.First(x => x.GetEventType() == GameEventType.Party) as PartyEvent).GetPartyPosition();

        // Within 15 units (compared squared, 225), searches start from the human's own position
        // instead.
        if(Vector3.SqrMagnitude(partyPosition - human.GetPosition()) < 15 * 15)
            partyPosition = human.GetPosition();

        // Values 0..7: 0-1 beer (25%), 2-5 dance (50%), 6 talk and 7 eat (12.5% each).
        var random = Random.Range(0, 8);
        switch(random)
        {
            case 0:
            case 1:
                var beerIneractable = human.SearchForInteractableWithInteraction(Interaction.DrinkBeer, 15, null, true, false, partyPosition);
                return new InteractionInfo(Interaction.DrinkBeer, beerIneractable, null, true, 70, false, true, false);
            case 2:
            case 3:
            case 4:
            case 5:
                var danceTask = human.SearchForTaskWithInteractionOnFloor(Interaction.Dance, 15, 1, partyPosition);
                return new InteractionInfo(Interaction.Dance, danceTask, null, true, 70);
            case 6:
                var talkPartner = human.SearchForTalkPartner();
                if(talkPartner == null)
                    return null;
                return new InteractionInfo(Interaction.Talk, talkPartner.GetInteractable(), null, true, 70);
            case 7:
                var interactable = human.expectations.foodExpectation.SelectBestFoodContainer(human.SearchForInteractablesWithInteraction(Interaction.Eat, 15), human);
                return new InteractionInfo(Interaction.Eat, interactable, null, true, 70);
        }

        return null;
    }

    public void InteractionControllerUpdate()
    {
        
    }

    public void PlayerAbortedInteraction(Interaction interaction)
    {
        
    }
}
