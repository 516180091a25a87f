/*
 * Character traits: combat temperament, outlook, health, appetite, sleep, intelligence, favorite
 * foods, allergies and limping.
 */
using System;

[Serializable]
public enum TraitType
{
	Pacifist,
	BattleHardened,
	Optimist,
	Pessimist,
	Killer,
	GoodHealth,
	BadHealth,
	Overeater,
	Survivor,
	Insomnia,
	Tireless,
	Smart,
	Dumb,
	FavoriteFoodPumpkingStew,
	FavoriteFoodFruitSalad,
	FavoriteFoodAppleStrudel,
	AllergicToApples,
	AllergicToPotatoes,
	AllergicToTomatoes,
	Limping
}
