using UnityEngine;

/// <summary>
/// The colonist's pay level (index into HumanAI.paymentLevelCoins). Active from 4 colonists on,
/// requiring level 1, and one level more for every 2 further colonists, up to the highest level.
/// </summary>
public class SalaryExpectation : Expectation
{
    private int prevExpected = -1;
    private int prevFulfilled = -1;

    public int GetCurrentlyExpectedSalaryLevel( HumanAI human )
    {
        int colonistCount = GetExpectationColonistCount( human );
        return colonistCount < 4 ? 0 : Mathf.Min( ( colonistCount - 2 ) / 2, HumanAI.paymentLevelCoins.Length - 1 );
    }

    public override void UpdateImpl( HumanAI human )
    {
        int expected = GetCurrentlyExpectedSalaryLevel( human );
        int fulfilled = human.paymentLevel;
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
            cachedDescription = Helper.SubstituteText( Localization.GetText( "notRelevantYet_Desc_salary" ), new Pair<string, string>( "firstName", human.firstName ), human.gender );
            return;
        }
        cachedTitle = Localization.GetText( "salarySatisfaction" + prevSatisfactionLevel.ToString() );
        cachedDescription = ( fulfilled >= expected ? "<color=white>✓" : "<color=#FFACAC>✗" ) + " " + Helper.SubstituteText( Localization.GetText( "salaryExpectation_Coins" ), new Pair<string, string>( "coins", HumanAI.paymentLevelCoins[Mathf.Max( expected, fulfilled )].ToString() ) ) + "</color>";
    }

    public override bool IsActive( HumanAI human )
    {
        return GetCurrentlyExpectedSalaryLevel( human ) > 0;
    }
}
