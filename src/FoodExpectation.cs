/*
 * Rates how well a human's recent meals meet a food standard that rises with the adjusted colony
 * size, and picks the food container the human should eat from. UpdateImpl compares the best meal
 * tier found in the meal history with the tier GetFoodExpectation demands. It turns the gap into a
 * SatisfactionLevel, a tick-or-cross description and a localized title, and recomputes only when
 * either tier changes. GetMealPreferences builds an ordered, shuffled wish list with allergens at
 * the end, and SelectBestFoodContainer walks that list to return the first stocked container that
 * serves a wanted food.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FoodExpectation : Expectation
{
    public override void UpdateImpl( HumanAI human )
    {
        FoodExpectationLevel expectationLevel = GetFoodExpectation( GetExpectationColonistCount( human ) );
        FoodExpectationLevel fulfillmentLevel = GetFullfillmentLevel( human );

        // On the first update the cache is always built, even when both levels equal the fields'
        // default values.
        if( !firstUpdate && expectationLevel == prevExpectationLevel && fulfillmentLevel == prevFullfilmentLevel )
        {
            return; //nothing changed
        }
        prevExpectationLevel = expectationLevel;
        prevFullfilmentLevel = fulfillmentLevel;

        // These comparisons use the enum's underlying values, so they depend on the declaration
        // order of FoodExpectationLevel. Close means at most one step below the expected level.
        var matched = fulfillmentLevel >= expectationLevel;
        var exceeded = fulfillmentLevel > expectationLevel;
        var close = fulfillmentLevel >= ( expectationLevel - 1 );
        // When the expectation is exceeded, the description names the higher level actually
        // reached. Otherwise it names the expected level, with a tick if met and a cross if not.
        cachedDescription = ( matched ? "<color=white>✓" : "<color=#FFACAC>✗" ) + " " + ( exceeded ? GetDescriptionOfLevel( fulfillmentLevel ) : GetDescriptionOfLevel( expectationLevel ) ) + "</color>";

        SatisfactionLevel satisfactionLevel;
        if( exceeded )
        {
            satisfactionLevel = SatisfactionLevel.Awesome;
        }
        else if( matched )
        {
            satisfactionLevel = SatisfactionLevel.Good;
        }
        else if( close )
        {
            satisfactionLevel = SatisfactionLevel.Insufficient;
        }
        else
        {
            satisfactionLevel = SatisfactionLevel.Bad;
        }

        cachedTitle = Localization.GetText( "foodSatisfaction" + satisfactionLevel.ToString() );
        prevSatisfactionLevel = satisfactionLevel;
    }

    private FoodExpectationLevel GetFullfillmentLevel( HumanAI human )
    {
        bool hadBakedMeal = false;
        bool hadGoodMeal = false;
        bool hadSimpleMeal = false;
        // Only BakedMeal, GoodMeal and SimpleMeal entries set a flag; other meal values are
        // ignored.
        foreach( var mealInfo in human.mealHistory )
        {
            switch( mealInfo.meal )
            {
                case Resource.BakedMeal:
                    hadBakedMeal = true;
                    break;

                case Resource.GoodMeal:
                    hadGoodMeal = true;
                    break;

                case Resource.SimpleMeal:
                    hadSimpleMeal = true;
                    break;
            }
        }

        if( hadBakedMeal && hadGoodMeal )
        {
            return FoodExpectationLevel.GoodAndBakedMeals;
        }
        else if( hadBakedMeal || hadGoodMeal )
        {
            return FoodExpectationLevel.GoodOrBakedMeals;
        }
        else if( hadSimpleMeal )
        {
            return FoodExpectationLevel.SimpleMeals;
        }
        else if( human.hunger > 0 )
        {
            // With no recorded meal of those kinds, a positive hunger value still counts as Food;
            // otherwise the result is None.
            return FoodExpectationLevel.Food;
        }

        return FoodExpectationLevel.None;
    }

    public string GetDescriptionOfLevel( FoodExpectationLevel level )
    {
        switch( level )
        {
            case FoodExpectationLevel.None:
                return "";
            case FoodExpectationLevel.Food:
                return Localization.GetText( "food" );
            case FoodExpectationLevel.SimpleMeals:
                return Localization.GetText( "simpleMeals" );
            case FoodExpectationLevel.GoodOrBakedMeals:
                return Localization.GetText( "goodOrBakedMeals" );
            case FoodExpectationLevel.GoodAndBakedMeals:
                return Localization.GetText( "goodAndBakedMeals" );
            default:
                return "";
        }
    }

    public override bool IsActive( HumanAI human )
    {
        return true;
    }

    public List<Resource> GetMealPreferences( HumanAI human )
    {
        // True when the latest meal by time was a BakedMeal, and false for an empty history.
        var prefersBaked = human.mealHistory.Count > 0 ? human.mealHistory.MaxBy( x => x.time ).meal == Resource.BakedMeal : false;

        var list = new List<Resource>();
        var favoriteFood = human.traitSet.GetFavoriteFood();
        if( favoriteFood != Resource.None )
        {
            list.Add( favoriteFood );
        }

        var allergicFood = human.traitSet.GetAllergicFood();

        // Ordering by a random key shuffles each group on its own, and the order differs on each
        // call.
        var rand = new System.Random();

        // After a baked meal the good-meal foods lead the list; otherwise the baked-meal foods do.
        // Both groups are added again below, so the list can hold duplicates, and only the first
        // occurrence affects the order.
        if( prefersBaked )
        {
            list.AddRange( GameState.GetChildResources( Resource.GoodMeal ).Where( x => !allergicFood.Contains( x ) ).OrderBy( x => rand.Next() ) );
        }
        else
        {
            list.AddRange( GameState.GetChildResources( Resource.BakedMeal ).Where( x => !allergicFood.Contains( x ) ).OrderBy( x => rand.Next() ) );
        }

        list.AddRange( GameState.GetChildResources( Resource.BakedMeal ).Where( x => !allergicFood.Contains( x ) ).OrderBy( x => rand.Next() ) );
        list.AddRange( GameState.GetChildResources( Resource.GoodMeal ).Where( x => !allergicFood.Contains( x ) ).OrderBy( x => rand.Next() ) );
        list.AddRange( GameState.GetChildResources( Resource.SimpleMeal ).Where( x => !allergicFood.Contains( x ) ).OrderBy( x => rand.Next() ) );
        list.AddRange( GameState.GetChildResources( Resource.FoodRawEdible ).Where( x => !allergicFood.Contains( x ) ).OrderBy( x => rand.Next() ) );
        // Allergens are never dropped, only moved to the end, so they remain a last resort.
        list.AddRange( allergicFood.OrderBy( x => rand.Next() ) );

        return list;
    }

    public List<Resource> GetMealPreferences( HumanAI human, Resource availableMealType )
    {
        var rand = new System.Random();

        var allergicFood = human.traitSet.GetAllergicFood();
        var result = GameState.GetChildResources( availableMealType );
        result.RemoveAll( x => allergicFood.Contains( x ) );
        // All of the human's allergic foods are appended, shuffled, whether or not they belong to
        // availableMealType.
        result.AddRange( allergicFood.OrderBy( x => rand.Next() ) );

        return result;
    }

    public FoodExpectationLevel GetFoodExpectation( int colonistCount )
    {
        // Thresholds on the adjusted count: below 4 is Food, 4 to 6 is SimpleMeals, 7 or 8 is
        // GoodOrBakedMeals and 9 or more is GoodAndBakedMeals. For example, 5 gives SimpleMeals.
        if( colonistCount < 4 )
        {
            return FoodExpectationLevel.Food;
        }
        else if( colonistCount < 7 )
        {
            return FoodExpectationLevel.SimpleMeals;
        }
        else if( colonistCount < 9 )
        {
            return FoodExpectationLevel.GoodOrBakedMeals;
        }
        else
        {
            return FoodExpectationLevel.GoodAndBakedMeals;
        }
    }

    public Interactable SelectBestFoodContainer( IEnumerable<Interactable> interactables, HumanAI human )
    {
        // Every candidate must be furniture with a FoodContainerModule; one interactable of any
        // other kind makes the method throw.
        if( interactables.Any( x => x.GetPrimaryHolder<Furniture>() == null || x.GetPrimaryHolder<Furniture>().GetModule<FoodContainerModule>() == null ) )
        {
            throw new Exception( "shouldn't be able to eat from anything that's not a foodcontainer, right?" );
        }

        // Only containers whose meal type has at least one unit in stock are considered.
        var foodContainers = interactables.Select( x => x.GetPrimaryHolder<Furniture>().GetModule<FoodContainerModule>() ).Where( x => GameState.Instance.GetResource( x.GetAvailableMeal() ) > 0 );
        foreach( var food in GetMealPreferences( human ) )
        {
            if( GameState.Instance.GetResource( food ) != 0 )
            {
                // A container matches when the meal it offers equals the aggregated resource of
                // the wanted food, so the first wanted food in stock that has such a container
                // decides. foodContainers is a lazy query and is filtered again on each lookup.
                var matching = foodContainers.FirstOrDefault( x => x.GetAvailableMeal() == GameState.GetAggregatedResource( food ) );
                if( matching != null )
                {
                    return matching.parent.GetInteractable();
                }
            }
        }

        // Null when no preferred food is both in stock and offered by a stocked container.
        return null;
    }

    private FoodExpectationLevel prevExpectationLevel;
    private FoodExpectationLevel prevFullfilmentLevel;
}
