/*
 * A plain holder that ties an InteractionRestricted to the panel and text GameObjects displaying
 * it; the constructor only copies its three arguments.
 */
using UnityEngine;

internal struct InteractionOption {
	public InteractionRestricted interactionRestricted;
	public GameObject panelObject;
	public GameObject textObject;

	public InteractionOption( InteractionRestricted interactionRestricted, GameObject panelObject, GameObject textObject ) {
		this.interactionRestricted = interactionRestricted;
		this.panelObject = panelObject;
		this.textObject = textObject;
	}
}
