/*
 * Contract for taking over a HumanAI's positioning: it reports what it controls, updates, and
 * binds or releases the human.
 */
using UnityEngine;

public interface HumanPositionController
{
	bool IsInteractionPossibleDuringControl(Interaction interaction, HumanAI human);

	bool ControlsRotation();

	bool DoesControlForceRagdoll();

	bool LocksUpHuman();

	InteractableHolder GetInteractableHolder();

	void UpdatePositionController();

	void SetPositionControlledHuman(HumanAI human);

	void ForceReleaseControl(HumanAI human, bool updateHuman = true);
}
