/*
 * Allows an interaction only during the listed seasons; an empty array blocks it all year.
 */
using System;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public class InteractionRestrictionSeason : InteractionRestriction
{
	private Season[] seasons;

	public InteractionRestrictionSeason(Season[] seasons)
	{
		this.seasons = seasons;
	}

	public override bool IsRestricted(Interactable interactable, Interaction interaction, HumanAI actor, bool issuedByAI, out string reason)
	{
		// The reason names the current season, localized by its enum name.
		reason = Helper.SubstituteText(Localization.GetText("notUsableInSeason"), new Dictionary<string, string>
		{
			{
				"season",
				Localization.GetText(SeasonManager.GetCurrentSeason().ToString())
			}
		});
		return !this.seasons.Contains(SeasonManager.GetCurrentSeason());
	}

	/// <summary>
	/// A plain loop gives the same answer as the full check without building the reason text.
	/// </summary>
	public override bool IsRestrictedFast(Interactable interactable, Interaction interaction, HumanAI actor, bool issuedByAI)
	{
		Season currentSeason = SeasonManager.GetCurrentSeason();
		for (int i = 0; i < this.seasons.Length; i++)
		{
			if (this.seasons[i] == currentSeason)
			{
				return false;
			}
		}
		return true;
	}
}
