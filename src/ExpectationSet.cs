/*
 * Groups a human's six expectations, updates them together and reduces them to one satisfaction
 * level that decides readiness for immigrants. The community entry is an InvalidExpectation, which
 * never counts as active.
 */
using System.Collections.Generic;
using UnityEngine;

public class ExpectationSet
{
    private List<Expectation> expectationList;

    public FoodExpectation foodExpectation = new FoodExpectation();
    public HomeExpectation homeExpectation = new HomeExpectation();
    public LifeSatisfactionExpectation lifeSatisfactionExpectation = new LifeSatisfactionExpectation();
    public PromotionExpectation promotionExpectation = new PromotionExpectation();
    public SalaryExpectation salaryExpectation = new SalaryExpectation();
    public InvalidExpectation friendExpectation = new InvalidExpectation("community");
    public ExpectationSet()
    {
        // Update runs the expectations in this list order.
        expectationList = new List<Expectation>()
    {
            foodExpectation,
            homeExpectation,
            lifeSatisfactionExpectation,
            promotionExpectation,
            salaryExpectation,
            friendExpectation
    };
    }

    public void SetInitialHumanCount( int humanCount )
    {
        // Until this is called, each expectation keeps its default starting count of 2, which adds
        // no offset.
        expectationList.ForEach( x => x.SetInitialHumanCount( humanCount ) );
    }

    public void Update( HumanAI human )
    {
        foreach( var expectation in expectationList )
        {
            expectation.Update( human );
        }
    }

    public Expectation.SatisfactionLevel GetSatisfactionLevel( HumanAI human )
    {
        // Starts at the top level and keeps the lowest among active expectations, which relies on
        // Bad < Insufficient < Good < Awesome. With no active expectation the result is Awesome.
        Expectation.SatisfactionLevel satisfactionLevel = Expectation.SatisfactionLevel.Awesome;
        foreach( var expectation in expectationList )
        {
            if( expectation.IsActive( human ) )
            {
                var expectationLevel = expectation.GetSatisfactionLevel();
                if( expectationLevel < satisfactionLevel )
                {
                    satisfactionLevel = expectationLevel;
                }
            }
        }

        return satisfactionLevel;
    }

    public bool IsReadyForImmigrants( HumanAI human )
    {
        var satisfaction = GetSatisfactionLevel( human );
        return satisfaction == Expectation.SatisfactionLevel.Good || satisfaction == Expectation.SatisfactionLevel.Awesome;
    }
}
