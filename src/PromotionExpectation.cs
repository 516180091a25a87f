using UnityEngine;

/// <summary>
/// The colonist's best profession level. Active from 5 colonists on: level 1 with 5 or 6
/// colonists, level 2 with 7 or 8, level 3 (the highest) from 9 on.
/// </summary>
public class PromotionExpectation : Expectation
{
    private int prevExpected = -1;
    private int prevFulfilled = -1;

    private int GetExpectedLevel( HumanAI human )
    {
        int colonistCount = GetExpectationColonistCount( human );
        return colonistCount < 5 ? 0 : Mathf.Min( 3, ( colonistCount - 3 ) / 2 );
    }

    public override void UpdateImpl( HumanAI human )
    {
        int expected = GetExpectedLevel( human );
        int fulfilled = human.profession.GetMaxProfessionLevel();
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
            cachedDescription = Helper.SubstituteText( Localization.GetText( "notRelevantYet_Desc_promotion" ), new Pair<string, string>( "firstName", human.firstName ), human.gender );
            return;
        }
        cachedTitle = Localization.GetText( "promotionSatisfaction" + prevSatisfactionLevel.ToString() );
        cachedDescription = ( fulfilled >= expected ? "<color=white>✓" : "<color=#FFACAC>✗" ) + " " + Helper.SubstituteText( Localization.GetText( "promotionExpectation_Level" ), new Pair<string, string>( "level", Mathf.Max( expected, fulfilled ).ToString() ) ) + "</color>";
    }

    public override bool IsActive( HumanAI human )
    {
        return GetExpectedLevel( human ) > 0;
    }
}
