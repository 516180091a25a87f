/*
 * Blocks furniture whose production module yields none of the wanted outputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public class InteractionRestrictionProduction : InteractionRestriction
{
	private List<string> outputs;

	public InteractionRestrictionProduction(List<string> outputs)
	{
		this.outputs = outputs;
	}

	public override bool IsRestricted(Interactable interactable, Interaction interaction, HumanAI actor, bool issuedByAI, out string reason)
	{
		reason = "Not possible";
		if (interactable == null)
		{
			return false;
		}
		if (!(interactable is FurnitureInteractable))
		{
			reason = "Not possible with this object";
			return false;
		}
		ProductionModule module = (interactable as FurnitureInteractable).GetFurniture().GetModule<ProductionModule>();
		if (module == null)
		{
			return false;
		}
		List<string> outputs = module.GetOutputs();
		// Null targets, non-furniture and furniture without a production module pass. With wanted
		// ["bread"] and module outputs ["beer","bread"] the check also passes.
		return !this.outputs.Any((x) => outputs.Contains(x));
	}
}
