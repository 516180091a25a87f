/*
 * Lets members of the boat's own faction leave the island. GetInteractions offers LeaveIsland only
 * to actors who share the parent's faction, and Interact removes that human through its human
 * manager.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoatModule : Module
{
	public override bool Interact(Interaction interaction, HumanAI human)
	{
		if(interaction == Interaction.LeaveIsland)
		{
			human.humanManager.DestroyHuman(human);
		}
		// Returns true for every interaction, including ones other than LeaveIsland.
		return true;
	}

	public override List<Interaction> GetEverPossibleNotRegisteredInteractions()
	{
		return new List<Interaction>
		{
			 Interaction.LeaveIsland
		};
	}

	public override IEnumerable<InteractionRestricted> GetInteractions(HumanAI actor, bool issuedByAI, bool objectInteraction)
	{
		if (objectInteraction)
		{
			yield break;
		}
		if(actor.faction != parent.faction)
		{
			yield break;
		}
		yield return new InteractionRestricted(Interaction.LeaveIsland);
	}
}
