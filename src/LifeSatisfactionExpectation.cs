using UnityEngine;

/// <summary>
/// The satisfaction level the colonist has reached through fulfilled wishes. Active from 5
/// colonists on, requiring level 1, and one level more for every 2 further colonists.
/// </summary>
public class LifeSatisfactionExpectation : Expectation
{
    private int prevExpected = -1;
    private int prevFulfilled = -1;

    private int GetExpectedLevel( HumanAI human )
    {
        int colonistCount = GetExpectationColonistCount( human );
        return colonistCount < 5 ? 0 : ( colonistCount - 3 ) / 2;
    }

    public override void UpdateImpl( HumanAI human )
    {
        int expected = GetExpectedLevel( human );
        int fulfilled = human.wishManager.satisfactionLevel;
        if( !firstUpdate && expected == prevExpected && fulfilled == prevFulfilled )
        {
            return; //nothing changed
        }
        prevExpected = expected;
        prevFulfilled = fulfilled;

        prevSatisfactionLevel = fulfilled > expected ? SatisfactionLevel.Awesome : ( fulfilled == expected ? SatisfactionLevel.Good : ( fulfilled == expected - 1 ? SatisfactionLevel.Insufficient : SatisfactionLevel.Bad ) );
        if( expected == 0 )
        {
            cachedTitle = Localization.GetText( "notRelevantYet_Title" );
            cachedDescription = Helper.SubstituteText( Localization.GetText( "notRelevantYet_Desc_lifeSatisfaction" ), new Pair<string, string>( "firstName", human.firstName ), human.gender );
            return;
        }
        cachedTitle = Localization.GetText( "lifeSatisfaction" + prevSatisfactionLevel.ToString() );
        cachedDescription = ( fulfilled >= expected ? "<color=white>✓" : "<color=#FFACAC>✗" ) + " " + Helper.SubstituteText( Localization.GetText( "lifeSatisfactionExpectation_Level" ), new Pair<string, string>( "level", Mathf.Max( expected, fulfilled ).ToString() ) ) + "</color>";
    }

    public override bool IsActive( HumanAI human )
    {
        return GetExpectedLevel( human ) > 0;
    }
}
