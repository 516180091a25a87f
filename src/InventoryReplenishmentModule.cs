using System;
using System.Collections.Generic;

/// <summary>
/// Source where humans fill their inventory with one resource, e.g. water from a well. It is
/// found through a filtered interaction, so searches ask for the resource.
/// </summary>
[Serializable]
public class InventoryReplenishmentModule : Module
{
    public string resourceName;

    private Resource resource;

    public Resource GetResource()
    {
        // None doubles as "not looked up yet".
        if (resource == Resource.None)
        {
            resource = GameState.GetResourceByString(resourceName);
        }
        return resource;
    }

    public override void Start()
    {
        RegisterInteractionWithFilter(new InteractionWithFilter(Interaction.TakeIntoInventory, new InteractionFilter(GetResource())));
    }

    public override IEnumerable<InteractionRestricted> GetInteractions(HumanAI actor, bool issuedByAI, bool objectInteraction)
    {
        if (objectInteraction)
        {
            yield break;
        }
        yield return new InteractionRestricted(Interaction.TakeIntoInventory);
    }

    /// <summary>
    /// Fills the human's inventory with the resource up to what a human can carry.
    /// </summary>
    public override bool Interact(Interaction interaction, HumanAI human)
    {
        if (interaction != Interaction.TakeIntoInventory)
        {
            return false;
        }
        human.inventory.Fill(GetResource());
        return true;
    }

    public string GetInteractionName()
    {
        return Helper.SubstituteText(Localization.GetText("TakeObject"), new Dictionary<string, string>
        {
            { "object", GameState.GetDisplayNameOfResource(GetResource()) }
        });
    }
}
