using UnityEngine;

/// <summary>
/// An expectation of a level that grows with the colony: a level above the expected one is
/// Awesome, equal Good, one short Insufficient, lower Bad; no expected level means not relevant yet.
/// </summary>
public abstract class LevelExpectation : Expectation
{
    private readonly string titleKey;
    private readonly string topic;
    private int prevExpected = -1;
    private int prevFulfilled = -1;

    protected LevelExpectation( string titleKey, string topic )
    {
        this.titleKey = titleKey;
        this.topic = topic;
    }

    protected abstract int GetExpectedLevel( HumanAI human );
    protected abstract int GetFulfilledLevel( HumanAI human );
    // The requirement's text for a level, e.g. "Level 2".
    protected abstract string GetLevelText( int level );

    public override void UpdateImpl( HumanAI human )
    {
        int expected = GetExpectedLevel( human );
        int fulfilled = GetFulfilledLevel( human );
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
            cachedDescription = Helper.SubstituteText( Localization.GetText( "notRelevantYet_Desc_" + topic ), new Pair<string, string>( "firstName", human.firstName ), human.gender );
            return;
        }
        cachedTitle = Localization.GetText( titleKey + prevSatisfactionLevel.ToString() );
        cachedDescription = ( fulfilled >= expected ? "<color=white>✓" : "<color=#FFACAC>✗" ) + " " + GetLevelText( Mathf.Max( expected, fulfilled ) ) + "</color>";
    }

    public override bool IsActive( HumanAI human )
    {
        return GetExpectedLevel( human ) > 0;
    }
}
