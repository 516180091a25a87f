/*
 * Base for colonist expectations. A subclass's UpdateImpl computes and stores the current
 * SatisfactionLevel along with a cached title and description, and the public Update wraps it to
 * notice when the level enters the satisfied band of Good or Awesome. Until a subclass assigns it,
 * the level is the enum default, Bad. GetExpectationColonistCount gives subclasses a headcount
 * adjusted for the colony's starting size.
 */
using UnityEngine;
using UnityEngine.Events;

public abstract class Expectation
{
    protected SatisfactionLevel prevSatisfactionLevel;
    protected bool firstUpdate
    {
        get; private set;
    }

    public Expectation()
    {
        firstUpdate = true;
    }

    public void Update( HumanAI human )
    {
        // Snapshot taken before UpdateImpl overwrites prevSatisfactionLevel, so the old and new
        // levels can be compared.
        var prevLevel = prevSatisfactionLevel;
        UpdateImpl( human );

        if( !firstUpdate )
        {
            if( IsSatisfied( human ) && prevSatisfactionLevel != prevLevel )
            {
                // Fires only on a move from Bad or Insufficient to Good or Awesome. A move from
                // Good to Awesome changes the level but not satisfaction, so it shows no text.
                if( ( ( prevLevel == SatisfactionLevel.Good ) || ( prevLevel == SatisfactionLevel.Awesome ) ) != IsSatisfied( human ) )
                {
                    if( IsActive( human ) )
                    {
                        FloatingTextManager.ShowText( Localization.GetText( "expectationFulfilled" ), human, 6f, Vector3.zero, new Color( 0.46f, 1f, 0.46f ), FloatingTextTemplate.Ascending );
                    }
                }
            }
        }
        // Cleared after UpdateImpl, so subclasses still see firstUpdate as true during their first
        // UpdateImpl call.
        firstUpdate = false;
    }

    public abstract void UpdateImpl( HumanAI human );
    public string GetDisplayTitle()
    {
        return cachedTitle;
    }

    public string GetFullfillmentDescription()
    {
        return cachedDescription;
    }

    public SatisfactionLevel GetSatisfactionLevel()
    {
        return prevSatisfactionLevel;
    }

    public bool IsSatisfied( HumanAI human )
    {
        var satisfaction = GetSatisfactionLevel();
        return satisfaction == SatisfactionLevel.Good || satisfaction == SatisfactionLevel.Awesome;
    }

    public void SetInitialHumanCount( int initialHumanCount )
    {
        this.initialHumanCount = initialHumanCount;
    }

    public abstract bool IsActive( HumanAI human );

    public int GetExpectationColonistCount( HumanAI human )
    {
        int colonistCount = 0;
        var humans = human.faction.GetHumans();
        for( int i = 0; i < humans.Count; i++ )
        {
            if( humans[i].alive && !humans[i].IsLockedUp() )
            {
                colonistCount++;
            }
        }

        // Counts alive members who are not locked up, minus half the starting headcount above two,
        // using integer division. A start of 6 with 7 counted gives 7 - (6 - 2) / 2 = 5; a start
        // of 2 or 3 gives no offset.
        return colonistCount - ( initialHumanCount - 2 ) / 2;
    }

    public enum SatisfactionLevel
    {
        Bad, Insufficient, Good, Awesome
    }

    /// <summary>
    /// The default starting count of 2 gives no offset in GetExpectationColonistCount.
    /// </summary>
    protected int initialHumanCount = 2;
    protected string cachedTitle = "Title";
    protected string cachedDescription = "Description";
}

public class InvalidExpectation : Expectation
{
    private string topic;
    public InvalidExpectation( string topic ) : base()
    {
        this.topic = topic;
    }

    public override void UpdateImpl( HumanAI human )
    {
        if( firstUpdate )
        {
            UpdateCached( human );
            // Subscribing only on the first call registers one listener, and the text is rebuilt
            // when the human is renamed.
            human.onNameChanged.AddListener( UpdateCached );
        }
    }

    private void UpdateCached( HumanAI human )
    {
        cachedTitle = Localization.GetText( "notRelevantYet_Title" );
        cachedDescription = Helper.SubstituteText( Localization.GetText( "notRelevantYet_Desc_" + topic ), new Pair<string, string>[] { new Pair<string, string>( "firstName", human.firstName ) }, human.gender );
    }

    public override bool IsActive( HumanAI human )
    {
        // Never active, so ExpectationSet leaves it out of the overall level and the fulfilled
        // text never appears for it.
        return false;
    }
}
