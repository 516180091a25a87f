/*
 * Drives the research summary every frame. It sizes the progress bar and sets its text, flashes
 * the research button while nothing is selected and some tech is still locked, and rebuilds the
 * tooltip whenever the current research changes.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ScienceSummary : MonoBehaviour
{
	public GameObject researchPanel;
	public GameObject barPanel;
	public Text barText;
	public GameObject researchPanelButtonFlasher;
	public TooltipHoverable researchTooltip;

	/// <summary>
	/// Starts as a non-null string so the first Update sees a change and sets the tooltip, even
	/// when no research is selected.
	/// </summary>
	private string researchCached = "someCachedTech";

	void Start ()
	{
		researchPanel.SetActive(false);
	}

	void Update()
	{
		float progress = 0;
		string detailString = "-/-";
		if (ResearchManager.Instance.GetCurrentResearch() != null)
		{
			int researchAmount = ResearchManager.Instance.GetCurrentResearchProgress();
			float totalResearchRequired = ResearchManager.Instance.GetCurrentResearchDescription().TotalCost();
			// The ratio is kept between 0.02 and 1, so the bar never vanishes. For example, 50 of
			// 200 gives 0.25, 0 of 200 gives 0.02, and 250 of 200 gives 1.
			progress = Mathf.Min(1, Mathf.Max(researchAmount / totalResearchRequired, 0.02f));
			detailString = researchAmount.ToString() + " / " + totalResearchRequired.ToString();
		}

		barPanel.transform.localScale = new Vector3(progress, 1, 1);
		barText.text = detailString;

		researchPanelButtonFlasher.SetActive(ResearchManager.Instance.GetCurrentResearch() == null && !ResearchManager.Instance.IsAllUnlocked());

		// The tooltip is rebuilt only when the current research name changes.
		if (researchCached != ResearchManager.Instance.GetCurrentResearch())
		{
			researchCached = ResearchManager.Instance.GetCurrentResearch();
			if (researchCached == null)
			{
				researchTooltip.Init(Localization.GetText("notificationTitle_NoResearchSelected"), "");
			}
			else
			{
				researchTooltip.Init(ResearchManager.Instance.GetCurrentResearchDescription().GetNameInGame(), ResearchManager.Instance.GetCurrentResearchDescription().unlockedStuffDescription);
			}
		}
	}
}
