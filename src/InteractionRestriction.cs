/*
 * Base for checks that can block an interaction: IsRestricted returns true when blocked and gives
 * a reason. By default the fast variant runs IsRestricted and drops the reason.
 */
using System;
using System.Collections.Generic;

[Serializable]
public abstract class InteractionRestriction
{
	public abstract bool IsRestricted(Interactable interactable, Interaction interaction, HumanAI actor, bool issuedByAI, out string reason);

	public virtual bool IsRestrictedFast(Interactable interactable, Interaction interaction, HumanAI actor, bool issuedByAI)
	{
		string text = "";
		return this.IsRestricted(interactable, interaction, actor, issuedByAI, out text);
	}

	public virtual List<InteractionFilter> GetFilters()
	{
		return new List<InteractionFilter>();
	}
}
