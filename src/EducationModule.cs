/*
 * Each entry of fields names an Interaction, parsed without regard to case. The module offers all
 * of them for direct use, and each offer carries a restriction on the Dumb trait. The same names
 * supply the list of interactions this module can ever offer.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class EducationModule : Module
{
	public string[] fields;

	public override List<Interaction> GetEverPossibleNotRegisteredInteractions()
	{
		var interactions = new List<Interaction>();
		foreach (var field in fields)
		{
			interactions.Add((Interaction)System.Enum.Parse(typeof(Interaction), field, true));
		}
		return interactions;
	}

	public override IEnumerable<InteractionRestricted> GetInteractions(HumanAI actor, bool issuedByAI, bool objectInteraction)
	{
		if (objectInteraction)
		{
			yield break;
		}
		foreach (var field in fields)
		{
			yield return new InteractionRestricted((Interaction)System.Enum.Parse(typeof(Interaction), field, true), new InteractionRestrictionTrait(TraitType.Dumb, true));
		}
	}
}
