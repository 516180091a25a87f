/*
 * Builds the tech tree once in Start from ResearchManager's descriptions. Each tech gets a panel
 * at its grid position, and a line is drawn from each predecessor to every tech that depends on
 * it. The lines' parent object is created before the panels' parent, so lines come first in
 * sibling order and draw behind the panels. Every frame refreshes the panels and recolors lines;
 * clicks arrive through CheckMouseClickHitResults, and the panel counts as escapable while
 * enabled.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ResearchPanel : MonoBehaviour, EscapableMenu
{
	public GameObject panelContainer;
	public TechPanel templatePanel;
	public LinePanel templateLinePanel;

	private GameObject techPanelsParent;
	private GameObject linesParent;

	/// <summary>
	/// Stores a line with its predecessor's name, because the line's color depends on whether that
	/// predecessor is researched.
	/// </summary>
	private struct LineStruct
	{
		public string name;
		public GameObject line;

		public LineStruct(string name, GameObject line)
		{
			this.name = name;
			this.line = line;
		}
	}

	private Dictionary<string, GameObject> techPanels = new Dictionary<string, GameObject>();
	private List<LineStruct> lines = new List<LineStruct>();

	private void Start()
	{
		templatePanel.gameObject.SetActive(false);
		templateLinePanel.gameObject.SetActive(false);
		linesParent = new GameObject();
		linesParent.transform.SetParent(transform, false);
		techPanelsParent = new GameObject();
		techPanelsParent.transform.SetParent(transform, false);

		List<TechnologyDescription> descs = ResearchManager.Instance.descriptions.Values.ToList();
		// Column count is the highest locationX plus one. Width is 80 + n·250 + (n−1)·60; with a
		// highest locationX of 3, n is 4, giving 80 + 1000 + 180 = 1260.
		float localWidth = descs.Max(x => x.locationX) + 1;

		GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 80.0f + localWidth * 250 + (localWidth - 1) * 60);

		foreach (TechnologyDescription desc in descs)
		{
			GameObject techPanel = Instantiate(templatePanel.gameObject);
			techPanel.SetActive(true);
			techPanel.transform.SetParent(techPanelsParent.transform, false);
			// Columns are 310 apart after a 40 margin, and rows go down 95 each. Location (2, 1)
			// is placed at (660, −95).
			techPanel.transform.localPosition = new Vector3(40 + desc.locationX * (250 + 60), -desc.locationY * (95), 0);
			techPanel.GetComponent<TechPanel>().Init(desc);
			// Dictionary.Add throws if two descriptions share a name.
			techPanels.Add(desc.name, techPanel);

			techPanel.GetComponent<TooltipHoverable>().Init(desc.GetNameInGame(), desc.unlockedStuffDescription);
		}

		foreach (GameObject panel in techPanels.Values)
		{
			foreach (string predecessor in panel.GetComponent<TechPanel>().techDescription.predecessors)
			{
				// The indexer throws if a predecessor name has no panel.
				GameObject predecessorPanel = techPanels[predecessor];

				// The line starts 95% across the predecessor's width and ends 5% into the
				// dependent panel's width, both at half the panel height.
				Vector3 from = predecessorPanel.transform.localPosition + new Vector3(predecessorPanel.GetComponent<RectTransform>().sizeDelta.x * 0.95f, -predecessorPanel.GetComponent<RectTransform>().sizeDelta.y * 0.5f, 0);
				Vector3 to = panel.transform.localPosition + new Vector3(panel.GetComponent<RectTransform>().sizeDelta.x * 0.05f, -panel.GetComponent<RectTransform>().sizeDelta.y * 0.5f, 0);

				GameObject line = Instantiate(templateLinePanel.gameObject);
				line.SetActive(true);
				line.transform.SetParent(linesParent.transform, false);
				line.GetComponent<LinePanel>().SetLine(from, to);
				lines.Add(new LineStruct(predecessor, line));
			}
		}

		UpdateUI();
	}

	private void OnEnable()
	{
		IngameMainMenuHandler.escapableMenus.Add(this);
	}

	public bool Escape()
	{
		bool result = panelContainer.activeInHierarchy;
		panelContainer.SetActive(false);
		return result;
	}

	private void OnDisable()
	{
		IngameMainMenuHandler.escapableMenus.Remove(this);
	}

	private void Update()
	{
		UpdateUI();
	}

	private void UpdateUI()
	{
		foreach (GameObject panel in techPanels.Values)
		{
			panel.GetComponent<TechPanel>().UpdateUI();
		}

		foreach (LineStruct line in lines)
		{
			// A line turns white once its predecessor is researched and stays gray before that.
			line.line.GetComponent<Image>().color = (ResearchManager.Instance.IsResearched(line.name) ? Color.white : Color.gray);
		}
	}

	/// <summary>
	/// The first TechPanel among the hits becomes the research target. Returning true tells the
	/// caller the click was used.
	/// </summary>
	public bool CheckMouseClickHitResults(List<RaycastResult> results)
	{
		foreach (var res in results)
		{
			if (res.gameObject.GetComponent<TechPanel>() != null)
			{
				string name = res.gameObject.GetComponent<TechPanel>().techDescription.name;
				ResearchManager.Instance.TrySetCurrentResearch(name);
				UpdateUI();
				return true;
			}
		}
		return false;
	}
}
