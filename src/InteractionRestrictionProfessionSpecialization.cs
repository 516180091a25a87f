/*
 * Applies only to AI-issued orders on furniture whose production module names a specialization.
 */
using System;

[Serializable]
public class InteractionRestrictionProfessionSpecialization : InteractionRestriction
{
	private ProfessionSpecialization specialization;

	public InteractionRestrictionProfessionSpecialization(ProfessionSpecialization specialization)
	{
		this.specialization = specialization;
	}

	public override bool IsRestricted(Interactable interactable, Interaction interaction, HumanAI actor, bool issuedByAI, out string reason)
	{
		reason = "";
		if (issuedByAI && interactable is FurnitureInteractable)
		{
			ProductionModule module = (interactable as FurnitureInteractable).GetFurniture().GetModule<ProductionModule>();
			if (module != null && module.professionSpecialization != null)
			{
				// The module's string is parsed to the enum, giving None when it doesn't parse.
				// The order passes only when the parsed value equals this specialization's type
				// and that specialization is active.
				bool flag = Helper.GetEnumFromString<ProfessionSpecialization.Type>(module.professionSpecialization, ProfessionSpecialization.Type.None) == this.specialization.type;
				if (!flag || (flag && !this.specialization.active))
				{
					return true;
				}
			}
		}
		return false;
	}
}
