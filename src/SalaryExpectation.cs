using UnityEngine;

/// <summary>
/// The colonist's pay level (index into HumanAI.paymentLevelCoins). Active from 4 colonists on,
/// requiring level 1, and one level more for every 2 further colonists, up to the highest level.
/// </summary>
public class SalaryExpectation : LevelExpectation
{
    public SalaryExpectation() : base( "salarySatisfaction", "salary" )
    {
    }

    public int GetCurrentlyExpectedSalaryLevel( HumanAI human )
    {
        int colonistCount = GetExpectationColonistCount( human );
        return colonistCount < 4 ? 0 : Mathf.Min( ( colonistCount - 2 ) / 2, HumanAI.paymentLevelCoins.Length - 1 );
    }

    protected override int GetExpectedLevel( HumanAI human )
    {
        return GetCurrentlyExpectedSalaryLevel( human );
    }

    protected override int GetFulfilledLevel( HumanAI human )
    {
        return human.paymentLevel;
    }

    protected override string GetLevelText( int level )
    {
        return Helper.SubstituteText( Localization.GetText( "salaryExpectation_Coins" ), new Pair<string, string>( "coins", HumanAI.paymentLevelCoins[level].ToString() ) );
    }
}
