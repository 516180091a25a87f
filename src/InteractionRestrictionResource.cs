/*
 * Blocks furniture whose resource or soil module holds a resource outside the allowed list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public class InteractionRestrictionResource : InteractionRestriction
{
	private List<Resource> resources;

	public InteractionRestrictionResource(Resource resource)
	{
		this.resources = new List<Resource>
		{
			resource
		};
	}

	public InteractionRestrictionResource(IEnumerable<Resource> resources)
	{
		this.resources = resources.ToList<Resource>();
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
		// The resource module is checked first, and the soil module only when there is none.
		// Furniture with neither, non-furniture and null targets all pass.
		ResourceModule module = (interactable as FurnitureInteractable).GetFurniture().GetModule<ResourceModule>();
		if (module != null)
		{
			return !this.resources.Contains(module.GetResource());
		}
		SoilModule soilModule = (interactable as FurnitureInteractable).GetFurniture().GetModule<SoilModule>();
		if (soilModule != null)
		{
			return !this.resources.Contains(soilModule.GetResource());
		}
		reason = "Wrong resource";
		return false;
	}

	/// <summary>
	/// Returns the internal list itself, so any changes a caller makes also affect this
	/// restriction.
	/// </summary>
	public List<Resource> GetResources()
	{
		return this.resources;
	}

	/// <summary>
	/// One filter per allowed resource, in list order.
	/// </summary>
	public override List<InteractionFilter> GetFilters()
	{
		return (from x in this.resources
		select new InteractionFilter(x)).ToList<InteractionFilter>();
	}
}
