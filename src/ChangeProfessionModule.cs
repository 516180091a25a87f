/*
 * Makes a piece of furniture a place where a human takes up the profession named by the profession
 * string. Start parses that string, ignoring case, into type. Only actors whose current profession
 * differs are offered the change. Interact applies it and refreshes the character panel if that
 * human is the one shown.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ChangeProfessionModule : Module
{
	public string profession = ProfessionType.NoJob.ToString();
	public ProfessionType type;

	public override void Start()
	{
		// The default NoJob name parses back to NoJob, so an unconfigured module matches actors
		// who have no job.
		type = (ProfessionType)System.Enum.Parse(typeof(ProfessionType), profession, true);
	}

	public override List<Interaction> GetEverPossibleNotRegisteredInteractions()
	{
		return new List<Interaction>
		{
			Interaction.ChangeProfession
		};
	}

	public override IEnumerable<InteractionRestricted> GetInteractions(HumanAI actor, bool issuedByAI, bool objectInteraction)
	{
		if(actor.profession.type != type)
		{
			yield return new InteractionRestricted(Interaction.ChangeProfession);
		}
	}

	public override bool Interact(Interaction interaction, HumanAI human)
	{
		human.profession.SetProfession(type, human);
		// update the info panel
		GameObject.Find("Canvas").GetComponent<CanvasHandler>().characterPanel.ShowInfoPanelIfHumanSelected(
			InfoSelectionPanel.InfoMode.Profession,
			human
		);

		return true;
	}

	/// <summary>
	/// The label is the localized BecomeA text, then a single space, then the profession's display
	/// name.
	/// </summary>
	public string GetInteractionName()
	{
		return Localization.GetText("BecomeA") + " " + Profession.GetProfessionName(type);
	}

	public bool MatchesProfession(ProfessionType type)
	{
		return this.type == type;
	}
}
