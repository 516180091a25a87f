/*
 * Adds itself to the main menu handler's escapable list while enabled. Escape hides the panel and
 * reports whether it had been visible in the hierarchy.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EscapablePanel : MonoBehaviour, EscapableMenu {

	private void OnEnable() {
		IngameMainMenuHandler.escapableMenus.Add(this);
	}

	private void OnDisable() {
		IngameMainMenuHandler.escapableMenus.Remove(this);
	}

	public bool Escape() {
		bool active = gameObject.activeInHierarchy;
		gameObject.SetActive(false);
		return active;
	}
}
