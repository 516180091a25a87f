/*
 * Declares the UI parts of a grid icon and a pairing of an icon with any identifying object. Also
 * declares the result of a mouse check over the grid (click, hit, which icon) and an event type
 * carrying the pressed pairing.
 */
using ProceduralToolkit;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.UI;

public class GridIcon : MonoBehaviour {
	public Image iconImage;
	public Image backgroundImage;
	public Button button;
	public TooltipHoverable tooltip;
}

public class IconObject {
	public object idObject;
	public GridIcon icon;

	public IconObject(object idObject, GridIcon icon) {
		this.idObject = idObject;
		this.icon = icon;
	}
}

public struct GridMouseCheckResult {
	public bool click;
	public bool iconHit;
	public IconObject iconObject;

	public GridMouseCheckResult(bool click, bool iconHit, IconObject iconObject) {
		this.click = click;
		this.iconHit = iconHit;
		this.iconObject = iconObject;
	}
}

public class GridButtonPressedEvent : UnityEvent<IconObject>{}
