/*
 * Displays one technology's name, its crystal and scroll costs, and its research progress bars.
 * Progress, availability and the current research all come from the research manager. Init stores
 * the description, hides the bar for any resource that costs nothing, and draws once. UpdateUI can
 * be called again to refresh the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class TechPanel : MonoBehaviour {
	
	public TechnologyDescription techDescription;

	public Text title;
	public Text crystalCost;
	public Text scrollCost;
	public GameObject crystalProgressContainer;
	public GameObject scrollProgressContainer;
	public GameObject crystalProgressPanel;
	public GameObject scrollProgressPanel;
	public GameObject overlayPanel;
	public GameObject activeBorder;

	public void Init(TechnologyDescription description) {
		techDescription = description;
		crystalProgressContainer.SetActive(description.crystalCost > 0);
		scrollProgressContainer.SetActive(description.scrollCost > 0);
		UpdateUI();
	}

	public void UpdateUI() {
		title.text = techDescription.GetNameInGame();
		crystalCost.text = techDescription.crystalCost.ToString();
		scrollCost.text = techDescription.scrollCost.ToString();

		float crystalProgress = Mathf.Min(ResearchManager.Instance.GetResearchProgressPercentage(techDescription.name, Resource.Crystal));
		// Progress is floored at 0.04 so a bar never collapses to zero width, and a full bar spans
		// the parent's width minus 4. Example: progress 0.5 in a 104-wide parent gives 50.
		crystalProgress = Mathf.Max(crystalProgress, 0.04f);
		float crystalBarWidth = crystalProgressPanel.transform.parent.GetComponent<RectTransform>().rect.width;
		crystalProgressPanel.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, crystalProgress * (crystalBarWidth - 4));

		float scrollProgress = Mathf.Min(ResearchManager.Instance.GetResearchProgressPercentage(techDescription.name, Resource.Scroll));
		scrollProgress = Mathf.Max(scrollProgress, 0.04f);
		float scrollBarWidth = scrollProgressPanel.transform.parent.GetComponent<RectTransform>().rect.width;
		scrollProgressPanel.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, scrollProgress * (scrollBarWidth - 4));

		bool canResearch = ResearchManager.Instance.CanResearch(techDescription.name);
		bool isResearched = ResearchManager.Instance.IsResearched(techDescription.name);
		// The bars show only for technologies that can be researched or already are. Otherwise an
		// overlay covers the panel.
		crystalProgressPanel.SetActive(canResearch || isResearched);
		scrollProgressPanel.SetActive(canResearch || isResearched);
		overlayPanel.SetActive(!canResearch && !isResearched);

		// The border marks the technology that is being researched right now.
		activeBorder.SetActive(ResearchManager.Instance.GetCurrentResearch() == techDescription.name);
	}
}
