/*
 * Equipment effects, with None as the zero default value.
 */
using System;

[Serializable]
public enum EquipmentEffect
{
	None,
	TreeYieldHigh,
	MiningYieldHigh,
	WateringPlants,
	FasterSowingAndWatering,
	FasterForesting,
	FasterMining,
	FasterResearching,
	FasterCrafting
}
