/*
 * Resources, with None at zero, spanning raw and cooked foods, meals, healing items, building
 * materials, coins, scrolls, beer and water; declaration order fixes each value.
 */
using System;

[Serializable]
public enum Resource
{
	None,
	FoodRaw,
	FoodRawEdible,
	Apple,
	Tomato,
	Pumpkin,
	Potato,
	Strawberry,
	Wheat,
	FoodCooked,
	BakedApple,
	BakedPotato,
	BakedTomato,
	PumpkinStew,
	PotatoSoup,
	FruitSalad,
	Bread,
	StrawberryCake,
	AppleStrudel,
	SimpleMeal,
	GoodMeal,
	BakedMeal,
	HealingPlant,
	HealingPlantCultivated,
	HealingPlantWild,
	HealingPotion,
	Medicine,
	IronOre,
	Stone,
	Wood,
	Cotton,
	Crystal,
	Coins,
	Scroll,
	Beer,
	Water,
	FoodEdible
}
