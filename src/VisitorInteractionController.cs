/*
 * Gives visitors a single proposal: leave the island by boat at priority 88 once their faction is
 * leaving and has a boat. Locked-up visitors propose nothing.
 */
using UnityEngine;

public class VisitorInteractionController : InteractionController
{
    private VisitorFaction visitorFaction;

    public VisitorInteractionController(VisitorFaction visitorFaction)
    {
        this.visitorFaction = visitorFaction;
    }

    public InteractionInfo GetInteractionProposal(HumanAI human)
    {
        if(human.IsLockedUp())
            return null;

        if(visitorFaction.IsLeaving() && visitorFaction.GetBoat() != null)
            return new InteractionInfo(Interaction.LeaveIsland, visitorFaction.GetBoat(), null, true, 88, true, true, false);

        return null;
    }

    public void InteractionControllerUpdate() { }
    public void PlayerAbortedInteraction(Interaction interaction) { }
}
