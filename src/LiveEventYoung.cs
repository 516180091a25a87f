/*
 * Early-life events: childhood outcomes, parents' deaths, upbringing, spying, illness, war
 * recruitment and kidnapping, numbered from zero.
 */
using System;

[Serializable]
public enum LiveEventYoung
{
	ChildhoodProdigy,
	ChildhoodDumbass,
	MotherDiedGruesome,
	FatherDiedGruesome,
	ParentsDiedGruesome,
	MotherDiedIllness,
	FatherDiedIllness,
	ParentsDiedIllness,
	GrewUpPoor,
	GrewUpRich,
	HappyChildhood,
	Spy,
	Assassin,
	IllnessSurvivor,
	WarRecruitement,
	EvadedWarRecruitement,
	KidnappedForcedLabor,
	KidnappedMercenaryTraining
}
