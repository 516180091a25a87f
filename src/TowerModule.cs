/*
 * Lets one human occupy a tower through the parent's PositionControlModule, offering GuardTower
 * only while that position is free. Start throws when the module is missing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TowerModule : Module
{
	public float protectionMultiplier = 0.5f;

	public override void Start()
	{
		if(GetPositionControlModule() == null)
		{
			throw new Exception("Tower needs PositionControlModule");
		}
	}

	public override List<Interaction> GetEverPossibleNotRegisteredInteractions()
	{
		return new List<Interaction> { Interaction.GuardTower };
	}

	public override IEnumerable<InteractionRestricted> GetInteractions(HumanAI actor, bool issuedByAI, bool objectInteraction)
	{
		if(objectInteraction)
			yield break;

		if(!GetPositionControlModule().HasOccupant())
			yield return new InteractionRestricted(Interaction.GuardTower, (InteractionRestriction)null);
	}

	private PositionControlModule GetPositionControlModule()
	{
		return parent.GetModule<PositionControlModule>();
	}

	public override bool Interact(Interaction interaction, HumanAI human)
	{
		// Occupancy is checked again at interaction time, so a human arriving after the position
		// was taken gets false.
		if(interaction == Interaction.GuardTower && !GetPositionControlModule().HasOccupant())
		{
			GetPositionControlModule().SetOccupant(human);
			return true;
		}
		return false;
	}
}
