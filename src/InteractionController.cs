/*
 * Per-update hook, interaction proposals for a HumanAI, and notice of a player abort.
 */
using UnityEngine;

public interface InteractionController
{
	void InteractionControllerUpdate();

	InteractionInfo GetInteractionProposal(HumanAI human);

	void PlayerAbortedInteraction(Interaction interaction);
}
