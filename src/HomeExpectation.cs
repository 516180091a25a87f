/// <summary>
/// Where the colonist sleeps. Always active. Up to 3 colonists an own sleeping spot is enough, up
/// to 6 the bed must stand in a room, from 7 on the bedroom and the rooms joined to it must not be
/// shared with anyone (an own house).
/// </summary>
public class HomeExpectation : LevelExpectation
{
    private static readonly string[] levelKeys = { "", "homeExpectation_SleepingSpot", "homeExpectation_Bedroom", "homeExpectation_House" };

    // The expected level is never 0, so the not-relevant text of the base never shows.
    public HomeExpectation() : base( "homeSatisfaction", "home" )
    {
    }

    protected override int GetExpectedLevel( HumanAI human )
    {
        int colonistCount = GetExpectationColonistCount( human );
        return colonistCount < 4 ? 1 : ( colonistCount < 7 ? 2 : 3 );
    }

    protected override string GetLevelText( int level )
    {
        return Localization.GetText( levelKeys[level] );
    }

    /// <summary>
    /// 0 no bed of its own, 1 an own bed, 2 the bed is in a room, 3 an unshared bedroom or house.
    /// </summary>
    protected override int GetFulfilledLevel( HumanAI human )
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
}
