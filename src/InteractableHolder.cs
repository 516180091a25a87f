/*
 * Supplies the Interactable it holds through one getter.
 */
using UnityEngine;

public interface InteractableHolder
{
	Interactable GetInteractable();
}
