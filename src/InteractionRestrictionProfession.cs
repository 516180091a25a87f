/*
 * Blocks furniture whose change-profession module does not match the given profession.
 */
using System;

[Serializable]
public class InteractionRestrictionProfession : InteractionRestriction
{
	private ProfessionType professionType;

	public InteractionRestrictionProfession(ProfessionType professionType)
	{
		this.professionType = professionType;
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
		ChangeProfessionModule module = (interactable as FurnitureInteractable).GetFurniture().GetModule<ChangeProfessionModule>();
		// Null targets, non-furniture and furniture without that module are never blocked.
		return !(module == null) && !module.MatchesProfession(this.professionType);
	}
}
