/*
 * Game modes, None first, covering people, build, game over and settings.
 */
using System;

[Serializable]
public enum GameMode
{
	None,
	People,
	PeopleGroup,
	FurnitureStatus,
	Build,
	GameOver,
	ColonySettings
}
