/*
 * Four faction types: colony, goblins, migrants and trader.
 */
using System;

[Serializable]
public enum FactionType
{
	Colony,
	Goblins,
	Migrants,
	Trader
}
