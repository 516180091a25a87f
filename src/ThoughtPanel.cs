/*
 * Lists the current human's thoughts every frame as text rows cloned from a hidden template. The
 * mood impact is green when positive and red otherwise, and each row has a tooltip with the
 * thought's description. UpdateHuman sets which human is shown, and nothing updates until it has
 * been called.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ThoughtPanel : MonoBehaviour {
	
	public GameObject templateTextPanel;
	public GameObject content;
	public Color greenColor;
	public Color redColor;

	private HumanAI human;

	public void UpdateHuman(HumanAI human) {
		this.human = human;
		templateTextPanel.SetActive(false);
	}

	void Update() {
		if (human == null)
			return;
		ThoughtSet thoughtSet = human.thoughtSet;
		var currentItems = new List<GameObject>();
		for (int i = 0; i < content.transform.childCount; i++) {
			var go = content.transform.GetChild(i).gameObject;
			if (go != templateTextPanel)
				currentItems.Add(go);
		}

		// Instantiate or delete clones until we have correct number
		int delta = thoughtSet.thoughts.Count - currentItems.Count;
		if (delta > 0) {
			for (int i = 0; i < delta; i++) {
				var clone = Instantiate(templateTextPanel);
				clone.SetActive(true);
				clone.transform.SetParent(content.transform, false);
				// Each new row gets a TooltipHoverable, which is reinitialised every frame below.
				clone.AddComponent<TooltipHoverable>();
				currentItems.Add(clone);
			}
		} else if (delta < 0) {
			for (int i = 0; i < -delta; i++) {
				Destroy(currentItems[i]);
			}
			currentItems.RemoveAll(x => x == null);
		}

		// Update
		int j = 0;
		foreach (Thought thought in thoughtSet.GetOrderedThoughts(human)) {
			var text = currentItems[j].transform.Find("templateText").GetComponent<Text>();
			text.text = thought.GetTitle();
			// An impact of exactly zero counts as negative and is shown in red.
			var color = thought.GetMoodImpact(human) > 0 ? greenColor : redColor;
			text.color = color;
			var impact = thought.GetMoodImpact(human).ToString();
			currentItems[j].transform.Find("templateImpact").GetComponent<Text>().text = impact;
			currentItems[j].transform.Find("templateImpact").GetComponent<Text>().color = color;
			currentItems[j].GetComponent<TooltipHoverable>().Init(thought.GetTitle(), thought.GetDescription());
			j++;
		}
	}
}
