/*
 * Builds a vertical list of buttons from entry configurations by cloning a hidden template and
 * resizing the panel to fit. Clicks are reported by entry index to a callback supplied by the
 * caller. SetEntries replaces the configurations and the callback, then rebuilds, and Start also
 * rebuilds once. Each rebuild destroys the previous clones first, so button indices match
 * positions in the current configuration list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CustomSelectionPanel : MonoBehaviour {

	public CustomSelectionButton templateButton;
	public int topBottomPadding;
	public int spacing;
	public int buttonHeight;

	private List<CustomSelectionButton> buttons = new List<CustomSelectionButton>();
	private List<CustomSelectionButtonConfiguration> configs = new List<CustomSelectionButtonConfiguration>();
	private Action<int> onClickAction;

	void Start() {
		UpdateUI();
	}

	public void SetEntries(List<CustomSelectionButtonConfiguration> configs, Action<int> onClickAction) {
		this.configs = configs;
		this.onClickAction = onClickAction;
		UpdateUI();
	}

	public List<CustomSelectionButton> GetButtonObjects() {
		return buttons;
	}

	private void UpdateUI() {
		foreach (var button in buttons) {
			Destroy(button.gameObject);
		}
		buttons.Clear();
		// Example: padding 10, three buttons of height 30 and spacing 5 give 10 + 90 + 10 = 110.
		// With no entries the spacing term is negative, giving padding minus spacing.
		int newHeight = topBottomPadding + configs.Count * buttonHeight + (configs.Count - 1) * spacing;
		GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newHeight);

		templateButton.gameObject.SetActive(false);
		int i = 0;
		foreach (var config in configs) {
			GameObject clone = Instantiate(templateButton.gameObject);
			clone.GetComponent<CustomSelectionButton>().text.text = config.entry;
			clone.transform.SetParent(transform, false);
			clone.SetActive(true);
			buttons.Add(clone.GetComponent<CustomSelectionButton>());

			// A tooltip is enabled only when both the title and the description are set.
			bool hasTooltip = config.tooltipTitle != null && config.tooltipDescription != null;
			clone.GetComponent<TooltipHoverable>().enabled = hasTooltip;
			if (hasTooltip) {
				clone.GetComponent<TooltipHoverable>().Init(config.tooltipTitle, config.tooltipDescription);
			}

			if (config.icon != null) {
				clone.GetComponent<CustomSelectionButton>().icon.sprite = config.icon;
			}
			clone.GetComponent<CustomSelectionButton>().icon.gameObject.SetActive(config.icon != null);

			// Copying the counter gives each listener its own index instead of the loop's final
			// value.
			int localI = i;
			clone.GetComponent<Button>().onClick.AddListener(() => OnButtonClick(localI));
			i++;
		}
	}

	private void OnButtonClick(int idx) {
		if (onClickAction != null)
			onClickAction(idx);
	}

	void Update() {}

	public void SetButtonTextColor(int idx, Color color) {
		buttons[idx].transform.GetChild(0).gameObject.GetComponent<Text>().color = color;
	}
}
