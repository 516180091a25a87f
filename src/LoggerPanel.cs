/*
 * Each frame, shows a log view for the interactable that was clicked last. The title depends on
 * the interactable's kind, and the body holds the latest messages Logger keeps for its
 * representation ID. When a human is selected, it is also added to or removed from
 * Logger.watchedHumans to match the watch toggle.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LoggerPanel : MonoBehaviour {
	public Text titleText;
	public Text loggingText;
	public ToggleButton watchButton;
	public ClickHandler clickHandler;

	private void Update() {
		Interactable interactable = clickHandler.lastInteractableClicked;
		if ( interactable != null && interactable.IsValid() ) {
			string title = "";
			if ( interactable is HumanInteractable ) {
				title = interactable.GetPrimaryHolder<HumanAI>().GetFullName();
				// This runs every frame while a human is selected, so toggling the watch button
				// takes effect without another click.
				SetWatchHuman( interactable.GetPrimaryHolder<HumanAI>() );
			}
			else if ( interactable is FurnitureInteractable ) {
				title = interactable.GetPrimaryHolder<Furniture>().GetDescription().GetDisplayName();
			}
			else if ( interactable is EquipmentInteractable ) {
				title = "Equipment " +interactable.GetPrimaryHolder<EquipmentComponent>().GetID();
			}
			else {
				title = interactable.GetGameObject().ToString();
			}
			titleText.text = "Logger: " + title;

			List<LogMessage> messages = Logger.GetMessages( interactable.GetGameRepresentationID() );
			// Keeps the newest 30 messages. With 45 messages it skips 15; with 10, Max(0, -20)
			// gives 0 and it skips none.
			loggingText.text = string.Join( "\n", System.Linq.Enumerable.ToArray( System.Linq.Enumerable.Select( System.Linq.Enumerable.Skip( messages, Mathf.Max( 0, messages.Count - 30) ), x => x.msg ) ) );
		}
	}

	private void SetWatchHuman( HumanAI human ) {
		if ( watchButton.isPressed ) {
			if ( !Logger.watchedHumans.Contains( human ) ) {
				Logger.watchedHumans.Add( human );
			}
		}
		else {
			if ( Logger.watchedHumans.Contains( human ) ) {
				Logger.watchedHumans.Remove( human );
			}
		}
	}
}
