/*
 * Visitor faction: its leaving status, its boat Interactable, and its reaction to colony attacks.
 */
using UnityEngine;

public interface VisitorFaction
{
	bool IsLeaving();

	Interactable GetBoat();

	void AttackedByColony();
}
