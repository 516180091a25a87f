/*
 * Four weather states, from sunny through snow storm.
 */
using System;

[Serializable]
public enum Weather
{
	Sunny,
	Foggy,
	Snowing,
	SnowStorm
}
