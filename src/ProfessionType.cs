/*
 * Profession types, with NoJob first so it is the zero value.
 */
using System;

[Serializable]
public enum ProfessionType
{
	NoJob,
	Farmer,
	Forester,
	Miner,
	Craftsman,
	Doctor,
	Scholar,
	Soldier
}
