/*
 * Shows the help menu while the help toggle button is pressed and hides it when the button is
 * released, through the button's pressed callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TopRightPanel : MonoBehaviour {

	public ToggleButton helpButton;
	public HelpMenu helpMenu;

	private void Start() {
		helpButton.pressedAction = new System.Action(ToggleHelpMenu);
	}

	private void ToggleHelpMenu() {
		helpMenu.gameObject.SetActive(helpButton.isPressed);
	}
}
