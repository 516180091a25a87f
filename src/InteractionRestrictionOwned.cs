/*
 * Blocks unless the target is furniture with an ownership module owned by the actor. Any
 * non-furniture target, a human included, is always blocked.
 */
using System;

[Serializable]
public class InteractionRestrictionOwned : InteractionRestriction
{
	public override bool IsRestricted(Interactable interactable, Interaction interaction, HumanAI actor, bool issuedByAI, out string reason)
	{
		reason = Helper.SubstituteText(Localization.GetText("notOwnedBy"), new Pair<string, string>[]
		{
			new Pair<string, string>("firstName", actor.firstName)
		});
		Furniture primaryHolder = interactable.GetPrimaryHolder<Furniture>();
		return primaryHolder == null || primaryHolder.GetModule<OwnershipModule>() == null || primaryHolder.GetModule<OwnershipModule>().owner != actor;
	}
}
