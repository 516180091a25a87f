/*
 * Ten game event kinds, from crazy colonist to party.
 */
using System;

[Serializable]
public enum GameEventType
{
	CrazyColonist,
	GoblinRaid,
	Flu,
	NotWorkingColonist,
	BugInfestation,
	DestroyFurniture,
	LazyDay,
	Trader,
	Migrant,
	Party
}
