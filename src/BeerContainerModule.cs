/*
 * Offers DrinkBeer to any actor for direct use, with no restriction, and nothing for
 * object-targeted queries. No Interact override appears here.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class BeerContainerModule : Module
{
	public override List<Interaction> GetEverPossibleNotRegisteredInteractions()
	{
		return new List<Interaction>
		{
			Interaction.DrinkBeer,
		};
	}

	public override IEnumerable<InteractionRestricted> GetInteractions(HumanAI actor, bool issuedByAI, bool objectInteraction)
	{
		if (objectInteraction)
		{
			yield break;
		}

		yield return new InteractionRestricted(Interaction.DrinkBeer);
	}
}
