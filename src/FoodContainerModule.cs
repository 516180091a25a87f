using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Place to take meals of one kind from the colony stock. A goblins-only container feeds goblins
/// without touching the stock and is not offered to anyone else.
/// </summary>
[Serializable]
public class FoodContainerModule : Module
{
    /// <summary>
    /// Resource name of the meal kind served, usually a group such as "foodRawEdible".
    /// </summary>
    public string mealName = "foodRawEdible";
    public bool goblinsOnly;

    private Resource meal;

    public Resource GetAvailableMeal()
    {
        // None doubles as "not looked up yet".
        if (meal == Resource.None)
        {
            meal = GameState.GetResourceByString(mealName);
        }
        return meal;
    }

    public override List<Interaction> GetEverPossibleNotRegisteredInteractions()
    {
        return new List<Interaction> { Interaction.Eat };
    }

    public override IEnumerable<InteractionRestricted> GetInteractions(HumanAI actor, bool issuedByAI, bool objectInteraction)
    {
        if (objectInteraction || goblinsOnly != (actor.faction.GetFactionType() == FactionType.Goblins))
        {
            yield break;
        }
        if (goblinsOnly)
        {
            yield return new InteractionRestricted(Interaction.Eat);
        }
        else
        {
            yield return new InteractionRestricted(Interaction.Eat, new InteractionRestrictionResourceAvailable(GetAvailableMeal(), 1));
        }
    }

    /// <summary>
    /// The food itself is taken by the eating human.
    /// </summary>
    public override bool Interact(Interaction interaction, HumanAI human)
    {
        return interaction == Interaction.Eat;
    }

    public string GetInteractionName()
    {
        return Localization.GetText("Eat") + " " + GameState.GetDisplayNameOfResource(GetAvailableMeal());
    }
}
