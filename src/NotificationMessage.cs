/*
 * Notification kinds for colony conditions: mood, fights, injuries, food shortages, research
 * needs, season changes and visitor departures. Values follow declaration order, starting at zero.
 */
using System;

[Serializable]
public enum NotificationMessage
{
	ColonistTerribleMood,
	Fight,
	LostConsciousness,
	Death,
	LowFood,
	NoFood,
	HungryNoFoodContainer,
	NoResearchSelected,
	Illness,
	ColonistJoined,
	MigrantsAreLeaving,
	SeasonChanged,
	AllergicReaction,
	BugInfestationOver,
	LastDayOfSeason,
	NeedToBuildBonfire,
	UnfulfilledExpectations,
	NeedBookstand,
	NeedToSelectResearch,
	NeedCrystals,
	NeedToAnalyzeCrystals,
	ColonistBadMood,
	TraderIsLeaving,
	AutosaveComplete,
	LegHurt,
	LegBroken,
	ArmHurt,
	ArmBroken,
	Party
}
