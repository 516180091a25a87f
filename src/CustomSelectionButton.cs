/*
 * Holds the scene references that one selection button exposes, and a plain data record for one
 * entry: its label, an optional tooltip title and description, and an optional icon.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class CustomSelectionButton : MonoBehaviour {

	public Text text;
	public Image icon;
	public SkillLevelDisplay skillLevelDisplay;
}

public class CustomSelectionButtonConfiguration {
	public string entry;
	public string tooltipTitle;
	public string tooltipDescription;
	public Sprite icon;

	public CustomSelectionButtonConfiguration(string entry, string tooltipTitle = null, string tooltipDescription = null, Sprite icon = null) {
		this.entry = entry;
		this.tooltipTitle = tooltipTitle;
		this.tooltipDescription = tooltipDescription;
		this.icon = icon;
	}
}
