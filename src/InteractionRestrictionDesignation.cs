/*
 * Limits AI-issued orders to designated furniture when the colony settings say this designation
 * should only be used where designated.
 */
using System;

[Serializable]
public class InteractionRestrictionDesignation : InteractionRestriction
{
	private Designation designation;

	public InteractionRestrictionDesignation(Designation designation)
	{
		this.designation = designation;
	}

	public override bool IsRestricted(Interactable interactable, Interaction interaction, HumanAI actor, bool issuedByAI, out string reason)
	{
		reason = "";
		bool flag = GameState.Instance.colonySettings.ShouldOnlyUseDesignated(this.designation);
		if (!issuedByAI || !flag)
		{
			return false;
		}
		Furniture primaryHolder = interactable.GetPrimaryHolder<Furniture>();
		if (primaryHolder == null)
		{
			return false;
		}
		DesignatableModule module = primaryHolder.GetModule<DesignatableModule>();
		// Blocks only furniture whose module has this designation and is not designated; targets
		// without furniture or without the module pass.
		return !(module == null) && module.GetDesignation() == this.designation && !module.isDesignated;
	}
}
