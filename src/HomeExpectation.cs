using UnityEngine;

/// <summary>
/// Where the colonist sleeps. Always active. Up to 3 colonists an own sleeping spot is enough, up
/// to 6 the bed must stand in a room, from 7 on the bedroom and the rooms joined to it must not be
/// shared with anyone (an own house).
/// </summary>
public class HomeExpectation : Expectation
{
    private static readonly string[] levelKeys = { "", "homeExpectation_SleepingSpot", "homeExpectation_Bedroom", "homeExpectation_House" };

    private int prevExpected = -1;
    private int prevFulfilled = -1;

    public override void UpdateImpl( HumanAI human )
    {
        int colonistCount = GetExpectationColonistCount( human );
        int expected = colonistCount < 4 ? 1 : ( colonistCount < 7 ? 2 : 3 );
        int fulfilled = GetFulfilledLevel( human );
        if( !firstUpdate && expected == prevExpected && fulfilled == prevFulfilled )
        {
            return; //nothing changed
        }
        prevExpected = expected;
        prevFulfilled = fulfilled;

        // One level short counts as Insufficient, as for food.
        prevSatisfactionLevel = fulfilled > expected ? SatisfactionLevel.Awesome : ( fulfilled == expected ? SatisfactionLevel.Good : ( fulfilled == expected - 1 ? SatisfactionLevel.Insufficient : SatisfactionLevel.Bad ) );
        cachedTitle = Localization.GetText( "homeSatisfaction" + prevSatisfactionLevel.ToString() );
        // Shows the reached level when it is higher than required, otherwise the required one.
        cachedDescription = ( fulfilled >= expected ? "<color=white>✓" : "<color=#FFACAC>✗" ) + " " + Localization.GetText( levelKeys[Mathf.Max( expected, fulfilled )] ) + "</color>";
    }

    /// <summary>
    /// 0 no bed of its own, 1 an own bed, 2 the bed is in a room, 3 an unshared bedroom or house.
    /// </summary>
    private int GetFulfilledLevel( HumanAI human )
    {
        if( human.GetOwnedStuff( OwnershipCategory.Bed ) == null )
        {
            return 0;
        }
        if( human.GetBedroom() == null )
        {
            return 1;
        }
        return human.HasOwnHouse() ? 3 : 2;
    }

    public override bool IsActive( HumanAI human )
    {
        return true;
    }
}
