/*
 * Fills one trait row in the UI with the trait's gendered title, its point value and a tooltip
 * whose description has the human's first name substituted.
 */
using UnityEngine;
using UnityEngine.UI;

public class TraitSelection : MonoBehaviour
{
	public Text title;
	public Text pointsText;
	public ToggleButton button;
	public TooltipHoverable tooltip;

	public TraitType trait { get; private set; }
	public int points { get; private set; }

	public void Init(TraitType trait, HumanAI human)
	{
		this.trait = trait;
		// Shows the magnitude, never less than 1: -3 gives 3, and 0 gives 1.
		this.points = Mathf.Max(1, Mathf.Abs(TraitSet.GetTraitPoints(trait)));

		title.text = TraitSet.GetTraitTitle(trait, human.gender);
		pointsText.text = Localization.GetXPoints(points);
		tooltip.Init(
			TraitSet.GetTraitTitle(trait, human.gender),
			Helper.SubstituteText(TraitSet.GetTraitDescription(trait), new Pair<string, string>[] { new Pair<string, string>("firstName", human.firstName) }, human.gender)
		);
    }
}
