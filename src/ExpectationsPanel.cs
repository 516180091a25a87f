/*
 * Shows one colonist's six expectations as icons and lets the player jump to that colonist's
 * sleeping spot. UpdateUI must run before the living button is used, because it stores the
 * colonist that ShowSleepingSpot reads. The button either selects the bed the colonist owns or
 * opens the household build panel and raises playerWantsToSetSleepingSpotEvent.
 * GetUnsatisfiedExpectationIcon picks which icon to point at.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;

public class ExpectationsPanel : MonoBehaviour
{
    public ExpectationIcon foodIcon;
    public ExpectationIcon livingIcon;
    public ExpectationIcon satisfactionIcon;
    public ExpectationIcon skillIcon;
    public ExpectationIcon moneyIcon;
    public ExpectationIcon friendshipIcon;
    public Button livingButton;
    public CanvasHandler canvasHandler;
    public BuildComponent buildComponent;

    /// <summary>
    /// Colonist from the last UpdateUI call; ShowSleepingSpot reads it when the living button is
    /// clicked.
    /// </summary>
    private HumanAI human;

    public UnityEvent playerWantsToSetSleepingSpotEvent = new UnityEvent();

    public void Start()
    {
        livingButton.onClick.AddListener(ShowSleepingSpot);
    }

    /// <summary>
    /// Builds a new list on each call, in a fixed order: food, living, satisfaction, skill, money,
    /// friendship.
    /// </summary>
    public List<ExpectationIcon> GetIcons()
    {
        return new List<ExpectationIcon>() { foodIcon, livingIcon, satisfactionIcon, skillIcon, moneyIcon, friendshipIcon };
    }

    public void UpdateUI(HumanAI human)
    {
        this.human = human;
        foodIcon.UpdateExpectation(human.expectations.foodExpectation, human);
        livingIcon.UpdateExpectation(human.expectations.homeExpectation, human);
        satisfactionIcon.UpdateExpectation(human.expectations.lifeSatisfactionExpectation, human);
        skillIcon.UpdateExpectation(human.expectations.promotionExpectation, human);
        moneyIcon.UpdateExpectation(human.expectations.salaryExpectation, human);
        friendshipIcon.UpdateExpectation(human.expectations.friendExpectation, human);
    }

    private void ShowSleepingSpot()
    {
        // With an owned bed, that bed's parent furniture is selected; with none, the household
        // build panel opens and listeners learn that the player wants to place one.
        if (human.GetOwnedStuff(OwnershipCategory.Bed) != null)
        {
            canvasHandler.SelectFurniture(human.GetOwnedStuff(OwnershipCategory.Bed).parent, true);
        }
        else
        {
            buildComponent.OpenBuildPanel(BuildSelectPanelMode.Household);
            playerWantsToSetSleepingSpotEvent.Invoke();
        }
    }

    /// <summary>
    /// Checks in a fixed order (food, home, life satisfaction, promotion) and returns the icon of
    /// the first unsatisfied one. Salary and friend expectations are not checked here, so the
    /// result is null whenever these four are satisfied.
    /// </summary>
    public ExpectationIcon GetUnsatisfiedExpectationIcon(HumanAI human)
    {
        if (!human.expectations.foodExpectation.IsSatisfied(human))
        {
            return foodIcon;
        }
        if (!human.expectations.homeExpectation.IsSatisfied(human))
        {
            return livingIcon;
        }
        if (!human.expectations.lifeSatisfactionExpectation.IsSatisfied(human))
        {
            return satisfactionIcon;
        }
        if (!human.expectations.promotionExpectation.IsSatisfied(human))
        {
            return skillIcon;
        }
        return null;
    }
}
