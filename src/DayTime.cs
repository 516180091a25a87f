/*
 * Four day-time phases in order, from dawn through night.
 */
using System;

[Serializable]
public enum DayTime
{
	Dawn,
	Midday,
	Dusk,
	Night
}
