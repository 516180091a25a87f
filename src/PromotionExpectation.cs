using UnityEngine;

/// <summary>
/// The colonist's best profession level. Active from 5 colonists on: level 1 with 5 or 6
/// colonists, level 2 with 7 or 8, level 3 (the highest) from 9 on.
/// </summary>
public class PromotionExpectation : LevelExpectation
{
    public PromotionExpectation() : base( "promotionSatisfaction", "promotion" )
    {
    }

    protected override int GetExpectedLevel( HumanAI human )
    {
        int colonistCount = GetExpectationColonistCount( human );
        return colonistCount < 5 ? 0 : Mathf.Min( 3, ( colonistCount - 3 ) / 2 );
    }

    protected override int GetFulfilledLevel( HumanAI human )
    {
        return human.profession.GetMaxProfessionLevel();
    }

    protected override string GetLevelText( int level )
    {
        return Helper.SubstituteText( Localization.GetText( "promotionExpectation_Level" ), new Pair<string, string>( "level", level.ToString() ) );
    }
}
