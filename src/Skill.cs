/*
 * Skills, with Undefined at zero, covering cooking, sowing, mining, forging, bow making, medical
 * treatments, weapon fighting, tool use, master outfits and armor. Each member's number is its
 * declaration position, so reordering shifts the values.
 */
using System;

[Serializable]
public enum Skill
{
	Undefined,
	CampfireCooking,
	KitchenCooking,
	Baking,
	SowStrawberries,
	SowWheat,
	MiningIron,
	Forging,
	MakingBows,
	FightingBow,
	MakingMedicalPotions,
	BetterTreatments,
	BandageWounds,
	FluTreatment,
	ApplySplints,
	SplintMaster,
	FightingWoodenSwords,
	FightingStoneSwords,
	FightingMetalSwords,
	WoodcuttingStoneTools,
	WoodcuttingMetalTools,
	MiningStoneTools,
	MiningMetalTools,
	ResearchScrolls,
	ForesterMasterOutfit,
	MinerMasterOutfit,
	CraftsmanMasterOutfit,
	FarmerMasterOutfit,
	DoctorMasterOutfit,
	MediumArmor,
	HeavyArmor,
	ScholarBaseOutfit,
	ScholarMasterOutfit
}
