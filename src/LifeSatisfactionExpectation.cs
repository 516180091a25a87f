using UnityEngine;

/// <summary>
/// The satisfaction level the colonist has reached through fulfilled wishes. Active from 5
/// colonists on, requiring level 1, and one level more for every 2 further colonists.
/// </summary>
public class LifeSatisfactionExpectation : LevelExpectation
{
    public LifeSatisfactionExpectation() : base( "lifeSatisfaction", "lifeSatisfaction" )
    {
    }

    protected override int GetExpectedLevel( HumanAI human )
    {
        int colonistCount = GetExpectationColonistCount( human );
        return colonistCount < 5 ? 0 : ( colonistCount - 3 ) / 2;
    }

    protected override int GetFulfilledLevel( HumanAI human )
    {
        return human.wishManager.satisfactionLevel;
    }

    protected override string GetLevelText( int level )
    {
        return Helper.SubstituteText( Localization.GetText( "lifeSatisfactionExpectation_Level" ), new Pair<string, string>( "level", level.ToString() ) );
    }
}
