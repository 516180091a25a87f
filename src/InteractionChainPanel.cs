/*
 * Shows a row of clickable icons for a human's queued interactions, and a click on one aborts that
 * interaction. UpdateInteractionChain discards the previous icons and clones a hidden template
 * once per interaction, in list order. So an icon's index in currentIcons equals that
 * interaction's index in the chain. CheckMouseClickHitResults passes this index to the stored
 * HumanAI when it asks for an abort.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InteractionChainPanel : MonoBehaviour {
	public GameObject template;
	/// <summary>
	/// Kept in the same order as the interactions list last passed in, and empty until the first
	/// update.
	/// </summary>
	private List<GameObject> currentIcons = new List<GameObject> ();
	private HumanAI currentHumanAI;

	private void Start() {
		// The panel's own Image is made fully transparent, and the template stays hidden so that
		// only its clones show.
		GetComponent<Image>().color = new Color(0f, 0f, 0f, 0f);
		template.SetActive(false);
	}

	public void UpdateInteractionChain( List<InteractionInfo> interactions, HumanAI humanAI ) {
		currentHumanAI = humanAI;
		// Destroy current icons.
		foreach ( GameObject icon in currentIcons ) {
			Destroy( icon );
		}
		currentIcons.Clear();
		// Add new icons.
		foreach ( InteractionInfo interactionInfo in interactions ) {
			AddInteractionIcon( interactionInfo.interactable.GetInteractionIcon( interactionInfo.interaction ), interactionInfo.interaction, interactionInfo.interactable );
		}
	}

	private void AddInteractionIcon( Sprite interactionIcon, Interaction interaction, Interactable interactable ) {
		// The clone starts inactive because Start deactivated the template. SetParent with false
		// keeps its local layout values under this panel.
		GameObject newIconObject = Instantiate( template );
		newIconObject.transform.SetParent( transform, false );
		// The tooltip text has its "keyBinding" placeholder replaced by the key name of the
		// current MultipleOrders binding.
		newIconObject.GetComponent<TooltipHoverable>().Init( interactable.GetInteractionName( interaction ), Helper.SubstituteText( Localization.GetText( "interactionChainIconDesc" ), new Pair<string,string>( "keyBinding", Helper.GetKeyCodeName( SettingsHandler.GetCurrentSettings().keybindings[Keybinding.MultipleOrders] ) ) ) );
		newIconObject.SetActive( true );
		GameObject iconObject = newIconObject.transform.Find( "icon" ).gameObject;
		if ( interactionIcon != null ) {
			iconObject.GetComponent<Image>().sprite = interactionIcon;
			iconObject.GetComponent<Image>().color = Color.white;
		}
		else {
			// Without a sprite, the icon is made fully transparent instead of showing the Image's
			// default look.
			iconObject.GetComponent<Image>().color = new Color( 0f, 0f, 0f, 0f );
		}
		currentIcons.Add( newIconObject );
	}

	public bool CheckMouseClickHitResults( List<RaycastResult> results ) {
		foreach ( RaycastResult r in results ) {
			for ( int i = 0; i < currentIcons.Count; i++ ) {
				// currentHumanAI is read only after an icon has matched, and icons exist only
				// after UpdateInteractionChain has set it.
				if ( currentIcons[i] == r.gameObject && currentHumanAI.IsControllable() ) {
					if ( currentHumanAI.AbortInteractionAt( i, true, false ) ) {
						currentHumanAI.decisionMaker.NoDecisionsForSeconds( 2.5f );
					}
					else {
						UIAudioSource.PlayAudioClip( UISound.Error );
					}
					// Returns true for any hit icon, whether or not the abort succeeded.
					return true;
				}
			}
		}
		return false;
	}
}
