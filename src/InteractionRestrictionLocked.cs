/*
 * Blocks an interaction when another human holds the target's interaction lock, and names the
 * holder in the reason.
 */
using System;
using System.Linq;

[Serializable]
public class InteractionRestrictionLocked : InteractionRestriction
{
	public override bool IsRestricted(Interactable interactable, Interaction interaction, HumanAI actor, bool issuedByAI, out string reason)
	{
		reason = "";
		// Null or invalid targets, unlocked ones (ID 0) and targets locked by the actor itself
		// pass.
		if (interactable == null || !interactable.IsValid() || interactable.interactionLockID == 0L || interactable.interactionLockID == actor.GetID())
		{
			return false;
		}
		// The holder is looked up only to word the reason: a colonist by first name, goblins and
		// visitors by kind. The interaction stays blocked even if nobody with that ID is found.
		HumanAI humanAI = actor.humanManager.GetHumans().FirstOrDefault((HumanAI x) => x.GetID() == interactable.interactionLockID);
		if (humanAI == null)
		{
			reason = Localization.GetText("somebodyElseIsUsingThat");
		}
		else
		{
			switch (humanAI.faction.GetFactionType())
			{
			case FactionType.Colony:
				reason = Helper.SubstituteText(Localization.GetText("firstNameIsUsingThat"), new Pair<string, string>[]
				{
					new Pair<string, string>("firstName", humanAI.firstName)
				});
				break;
			case FactionType.Goblins:
				reason = Localization.GetText("goblinIsUsingThat");
				break;
			case FactionType.Migrants:
			case FactionType.Trader:
				reason = Localization.GetText("visitorIsUsingThat");
				break;
			default:
				reason = Localization.GetText("somebodyElseIsUsingThat");
				break;
			}
		}
		return true;
	}
}
