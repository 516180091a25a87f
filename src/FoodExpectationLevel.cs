/*
 * Food expectation levels with explicit values from zero to four.
 */
using System;

[Serializable]
public enum FoodExpectationLevel
{
	None = 0,
	Food = 1,
	SimpleMeals = 2,
	GoodOrBakedMeals = 3,
	GoodAndBakedMeals = 4
}
