using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Offers the listed interactions (Interaction names, case ignored) to anyone; what they do is up
/// to the acting human, e.g. Dance, Drum or Enjoy.
/// </summary>
[Serializable]
public class GenericInteractionModule : Module
{
    public string[] interactions = new string[0];

    private List<Interaction> parsed;

    /// <summary>
    /// Parsed once; an unknown name makes Enum.Parse throw.
    /// </summary>
    private List<Interaction> GetParsedInteractions()
    {
        if (parsed == null)
        {
            parsed = interactions.Select(x => (Interaction)Enum.Parse(typeof(Interaction), x, true)).ToList();
        }
        return parsed;
    }

    public override List<Interaction> GetEverPossibleNotRegisteredInteractions()
    {
        return new List<Interaction>(GetParsedInteractions());
    }

    public override IEnumerable<InteractionRestricted> GetInteractions(HumanAI actor, bool issuedByAI, bool objectInteraction)
    {
        if (objectInteraction)
        {
            yield break;
        }
        foreach (Interaction interaction in GetParsedInteractions())
        {
            yield return new InteractionRestricted(interaction);
        }
    }

    public override bool Interact(Interaction interaction, HumanAI human)
    {
        return GetParsedInteractions().Contains(interaction);
    }
}
