/*
 * UI sound cues, with None at zero, for button presses, selection, furniture and construction
 * steps, interactions, alerts, saving and wish fulfilment.
 */
using System;

[Serializable]
public enum UISound
{
	None,
	ButtonDown,
	ButtonUp,
	HumanSelect,
	TakeFurniture,
	PlaceFurniture,
	Error,
	ConstructionStart,
	ConstructionStep,
	ConstructionDone,
	ShowInteractions,
	HoverOverInteraction,
	ClickOnInteraction,
	HideInteractions,
	RotateFurniture,
	MigrantsArrived,
	Screenshot,
	Fighting,
	Death,
	GoblinsAttacking,
	GameOver,
	NewColonist,
	NotificationGeneric,
	NotificationNegative,
	Promotion,
	TechnologyUnlocked,
	GameSaved,
	WishFulfilled
}
