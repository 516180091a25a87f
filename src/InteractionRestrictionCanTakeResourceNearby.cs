/*
 * Blocks an interaction unless some furniture that replenishes the given resource stands within
 * the given distance of the target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class InteractionRestrictionCanTakeResourceNearby : InteractionRestriction
{
	private Resource resourceToTake;

	private float distance;

	public InteractionRestrictionCanTakeResourceNearby(Resource resourceToTake, float distance)
	{
		this.resourceToTake = resourceToTake;
		this.distance = distance;
	}

	public override bool IsRestricted(Interactable interactable, Interaction interaction, HumanAI actor, bool issuedByAI, out string reason)
	{
		reason = Helper.SubstituteText(Localization.GetText("cantGetResourceNearby"), new Dictionary<string, string>
		{
			{
				"resource",
				GameState.GetDisplayNameOfResource(this.resourceToTake)
			}
		});
		// Squared distances are compared with a strict less-than. With distance 10 the limit is
		// 100, so a module offset by (6,0,8) gives exactly 100 and does not count.
		return !FurnitureFactory.GetModules<InventoryReplenishmentModule>().Any((x) => x.GetResource() == this.resourceToTake && Vector3.SqrMagnitude(x.parent.GetPosition() - interactable.GetWorldPosition()) < this.distance * this.distance);
	}

	public override bool IsRestrictedFast(Interactable interactable, Interaction interaction, HumanAI actor, bool issuedByAI)
	{
		// The same test, without building the localized reason.
		return !FurnitureFactory.GetModules<InventoryReplenishmentModule>().Any((x) => x.GetResource() == this.resourceToTake && Vector3.SqrMagnitude(x.parent.GetPosition() - interactable.GetWorldPosition()) < this.distance * this.distance);
	}
}
