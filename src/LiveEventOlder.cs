/*
 * Life events for later years, from military and business outcomes to imprisonment, lost lovers
 * and world-class careers, numbered implicitly from zero.
 */
using System;

[Serializable]
public enum LiveEventOlder
{
	SoldierPeace,
	SoldierHorrific,
	SoldierLoneSurvivor,
	Spy,
	Assassin,
	BusinessFailing,
	BusinessSucceeding,
	TradingEmpire,
	KidnappedForcedLabor,
	PrisonerOfWar,
	PrisonerOfWarHorrific,
	LoverDiedIllness,
	LoverDiedGruesome,
	LoverKidnapped,
	BetrayedByFriends,
	WorldClassCarpenter,
	WorldClassScholar,
	WorldClassGladiator,
	WorldClassDoctor,
	AlchemistGuild,
	DrunkMisfortune
}
