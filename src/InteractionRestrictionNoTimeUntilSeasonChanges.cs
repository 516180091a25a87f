/*
 * Blocks unconditionally, with a reason saying there is no time before the season changes. The
 * fast variant returns true without building that text.
 */
using System;

[Serializable]
public class InteractionRestrictionNoTimeUntilSeasonChanges : InteractionRestriction
{
	public override bool IsRestricted(Interactable interactable, Interaction interaction, HumanAI actor, bool issuedByAI, out string reason)
	{
		reason = Localization.GetText("noTimeBeforeSeasonChanges");
		return true;
	}

	public override bool IsRestrictedFast(Interactable interactable, Interaction interaction, HumanAI actor, bool issuedByAI)
	{
		return true;
	}
}
