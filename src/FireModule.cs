using System;
using System.Collections.Generic;

/// <summary>
/// Fire that humans sit at and enjoy; enjoying it turns the furniture's effects on for the time
/// (see YieldMicroInteraction.Enjoy).
/// </summary>
[Serializable]
public class FireModule : Module
{
    public override List<Interaction> GetEverPossibleNotRegisteredInteractions()
    {
        return new List<Interaction> { Interaction.Enjoy };
    }

    public override IEnumerable<InteractionRestricted> GetInteractions(HumanAI actor, bool issuedByAI, bool objectInteraction)
    {
        if (objectInteraction)
        {
            yield break;
        }
        yield return new InteractionRestricted(Interaction.Enjoy);
    }

    public override bool Interact(Interaction interaction, HumanAI human)
    {
        return interaction == Interaction.Enjoy;
    }

    /// <summary>
    /// Null for anything but Enjoy, so the default name is used.
    /// </summary>
    public string GetInteractionName(Interaction interaction)
    {
        if (interaction == Interaction.Enjoy)
        {
            return Localization.GetText("EnjoyFire");
        }
        return null;
    }
}
