/*
 * Lists the shown human's traits as cloned text rows with tooltips. The whole list is rebuilt when
 * a new human is set or when that human signals that its UI should update. UpdateHuman moves the
 * update listener from the previous human to the new one, so only the current human triggers
 * rebuilds.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TraitPanel : MonoBehaviour {
	
	public GameObject templateTextPanel;
	public GameObject content;

	private HumanAI human;
	private HashSet<TraitType> displayedTraits;

	private void Start() {
		templateTextPanel.SetActive(false);
	}

	public void UpdateHuman(HumanAI human) {
		if (this.human != null) {
			this.human.onShouldUpdateUI.RemoveListener(UpdateUIUsingHuman);
		}
		this.human = human;
		UpdateTraits();
		if (this.human != null) {
			this.human.onShouldUpdateUI.AddListener(UpdateUIUsingHuman);
		}
	}

	public void UpdateUIUsingHuman(HumanAI human) {
		UpdateTraits();
	}

	private void UpdateTraits() {
		var currentItems = new List<GameObject>();
		for (int i = 0; i < content.transform.childCount; i++) {
			var go = content.transform.GetChild(i).gameObject;
			if (go != templateTextPanel)
				currentItems.Add(go);
		}
		foreach (var elem in currentItems) {
			Destroy(elem);
		}
		if (human != null) {
			foreach (TraitType trait in human.traitSet.traits) {
				var clone = Instantiate(templateTextPanel);
				clone.SetActive(true);
				clone.transform.SetParent(content.transform, false);
				var title = TraitSet.GetTraitTitle(trait, human.gender);
				var description = TraitSet.GetTraitDescription(trait);
				// Fills the firstName placeholder in the trait description and passes the human's
				// gender along to the substitution.
				description = Helper.SubstituteText(description, new Dictionary<string, string> { { "firstName", human.firstName } }, human.gender);
				clone.transform.Find("templateText").GetComponent<Text>().text = title;
				clone.AddComponent<TooltipHoverable>().Init(title, description);
			}
		}
		// Records which traits are currently displayed. The set is empty when no human is set.
		displayedTraits = new HashSet<TraitType>();
		if (human != null)
			displayedTraits.UnionWith(human.traitSet.traits);
	}
}
