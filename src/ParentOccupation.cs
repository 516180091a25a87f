/*
 * Parent occupations, twenty-five values from blacksmith to criminal kingpin, numbered by
 * declaration order.
 */
using System;

[Serializable]
public enum ParentOccupation
{
	Blacksmith,
	Nobleman,
	Soldier,
	Woodcutter,
	Mason,
	Mage,
	Alchemist,
	Scholar,
	Translator,
	Doctor,
	CircusClown,
	Hunter,
	Assassin,
	Necromancer,
	Servant,
	Farmer,
	Barber,
	Cook,
	Knight,
	Shoemaker,
	Dragonslayer,
	Smuggler,
	Carpenter,
	Thief,
	CriminalKingpin
}
