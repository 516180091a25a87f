/*
 * Chooses an idle activity for a human about once a minute and, when asked, turns that choice into
 * a low-priority proposal (priority 10) by searching for a suitable target.
 * InteractionControllerUpdate only picks the kind of activity; GetInteractionProposal does the
 * search and caches the relax target between calls. Locked-up humans are limited to doing nothing
 * or sitting on the furniture that holds them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

public class IdleInteractionController : InteractionController
{
    /// <summary>
    /// Current activity kind, set by InteractionControllerUpdate and read by
    /// GetInteractionProposal.
    /// </summary>
    public Interaction interactionOfTheMinute;
    public InteractionInfo relaxInteractionInfo;
    /// <summary>
    /// Starts far in the past so the first update picks an activity at once.
    /// </summary>
    public double lastInteractionUpdate = -100;
    HumanAI human;

    public IdleInteractionController(HumanAI human)
    {
        this.human = human;
    }

    public InteractionInfo GetInteractionProposal(HumanAI human)
    {
        // No idle proposal while partying, during the idle cooldown or in combat.
        if(human.IsPartying()) return null;
        if(human.idleInteractionForbiddenTimer > 0 || human.controlMode == ControlMode.Combat) return null;

        int interactionPriority = 10;

        if(human.IsLockedUp())
        {
            // A locked-up human may only sit, and only on its position controller's furniture if
            // that furniture currently offers Sit.
            if(interactionOfTheMinute != Interaction.Sit) return null;

            var positionControlModule = human.GetPositionController() as PositionControlModule;
            if(positionControlModule == null) return null;

            var furniture = positionControlModule.parent;
            if(!furniture.GetInteractable().GetPossibleInteractions(human, true).Contains(Interaction.Sit)) return null;
            return new InteractionInfo(Interaction.Sit, furniture.GetInteractable(), null, true, interactionPriority);
        }

        switch(interactionOfTheMinute)
        {
            case Interaction.NoInteraction:
                return null;
            case Interaction.Relax:
                // The relax target is reused until the human is more than 20 units from it, then
                // searched again; a failed search returns null and leaves the old cache in place.
                if(relaxInteractionInfo == null || Vector3.Distance(relaxInteractionInfo.interactable.GetWorldPosition(), human.GetPosition()) > 20)
                {
                    var target = human.SearchForTaskWithInteractionOnFloor(Interaction.Relax, 15, 4);
                    if(target == null) return null;

                    relaxInteractionInfo = new InteractionInfo(interactionOfTheMinute, target, null, true, interactionPriority);
                }
                return relaxInteractionInfo;
            case Interaction.Talk:
                var talkPartner = human.SearchForTalkPartner();
                if(talkPartner == null) return null;
                return new InteractionInfo(Interaction.Talk, talkPartner.GetInteractable(), null, true, interactionPriority);
            case Interaction.Sit:
                var interactable = human.SearchForInteractableWithInteraction(Interaction.Sit, 50, new List<InteractionRestriction>() { new InteractionRestrictionFaction() });
                if(interactable == null) return null;
                return new InteractionInfo(Interaction.Sit, interactable, null, true, interactionPriority);
            case Interaction.Enjoy:
                var toEnjoy = human.SearchForInteractableWithInteraction(Interaction.Enjoy, 50, new List<InteractionRestriction>() { new InteractionRestrictionFaction() });
                if(toEnjoy == null) return null;
                return new InteractionInfo(Interaction.Enjoy, toEnjoy, null, true, interactionPriority);
        }

        return null;
    }

    public void InteractionControllerUpdate()
    {
        // The next pick is jittered by Random.Range(-20, 20), an int in -20..19, so it comes 40 to
        // 79 seconds after this one.
        if(Time.time - lastInteractionUpdate > 60)
        {            
            lastInteractionUpdate = Time.time + UnityEngine.Random.Range(-20, 20);

            if(human.IsLockedUp())
            {
                // Locked up: 0 or 1, each half the time, meaning nothing or sitting.
                switch(UnityEngine.Random.Range(0, 2))
                {
                    case 0:
                        interactionOfTheMinute = Interaction.NoInteraction;
                        break;
                    case 1:
                        interactionOfTheMinute = Interaction.Sit;
                        break;
                }
                return;
            }

            // Yields 0..3 with equal chance for relax, talk, sit and enjoy; relax at night becomes
            // nothing.
            switch(UnityEngine.Random.Range(0, 4))
            {
                case 4:
                    interactionOfTheMinute = Interaction.NoInteraction;
                    break;                
                case 0:
                    if(DayTimeController.IsDay())
                    {
                        interactionOfTheMinute = Interaction.Relax;
                        // Clears the cached relax target so a fresh one is searched for the new
                        // choice.
                        relaxInteractionInfo = null;
                    }
                    else
                        interactionOfTheMinute = Interaction.NoInteraction;
                    break;
                case 1:
                    interactionOfTheMinute = Interaction.Talk;
                    break;
                case 2:
                    interactionOfTheMinute = Interaction.Sit;
                    break;
                case 3:
                    interactionOfTheMinute = Interaction.Enjoy;
                    break;
            }
        }
    }

    public void PlayerAbortedInteraction(Interaction interaction)
    {

    }
}
