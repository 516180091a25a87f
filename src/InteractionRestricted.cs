using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Datastructure that describes an interaction and the required restrictions
/// </summary>
[System.Serializable]
public struct InteractionRestricted
{
    public Interaction interaction; // Interaction of the restricted interaction
    /// <summary>
    /// May be null when no restriction was given; null means unrestricted.
    /// </summary>
    public List<InteractionRestriction> restrictions; // List of restrictions that need to be checked before the interaction is allowed

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="interaction">Interaction of the restricted interaction</param>
    /// <param name="restriction">A single restriction that needs to be checked before the interaction is allowed</param>
    public InteractionRestricted(Interaction interaction, InteractionRestriction restriction = null)
    {
        this.interaction = interaction;
        if (restriction != null)
        {
            restrictions = new List<InteractionRestriction>() { restriction };
        }
        else
        {
            // The list is left null rather than empty; AddRestriction creates it on demand.
            restrictions = null;
        }
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="interaction">Interaction of the restricted interaction</param>
    /// <param name="restrictions">List of restrictions that need to be checked before the interaction is allowed</param>
    public InteractionRestricted(Interaction interaction, List<InteractionRestriction> restrictions)
    {
        this.interaction = interaction;
        // The list is stored as passed, not copied.
        this.restrictions = restrictions;
    }

    /// <summary>
    /// Adds a restriction to the restriction list
    /// </summary>
    /// <param name="restriction">Restriction that is to be added</param>
    public void AddRestriction(InteractionRestriction restriction)
    {
        // A null restriction is ignored.
        if (restriction != null)
        {
            // Being a struct, this must be called on a variable, not a copy, or the new list is
            // lost.
            if (restrictions == null)
            {
                restrictions = new List<InteractionRestriction>();
            }

            restrictions.Add(restriction);
        }
    }

    /// <summary>
    /// Returns the restriction status of the interaction
    /// </summary>
    public bool IsRestricted(Interactable interactable, HumanAI actor, bool issuedByAI)
    {
        // A null list means no restriction applies.
        if (restrictions == null)
        {
            return false;
        }

        // Checks run in list order and stop at the first restriction; IsRestrictedFast is used
        // here, while the reason path calls IsRestricted.
        for (int i = 0; i < restrictions.Count; i++)
        {
            if (restrictions[i].IsRestrictedFast(interactable, interaction, actor, issuedByAI))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the reason for why the interaction is not allowed
    /// </summary>
    public string GetRestrictionReason(Interactable interactable, HumanAI actor, bool issuedByAI)
    {
        // Starts empty, so no restrictions gives an empty string.
        string reason = "";
        if (restrictions != null)
        {
            foreach (InteractionRestriction restriction in restrictions)
            {
                // The out reason is overwritten on every check, so with no match the last check's
                // reason is returned, which may be non-empty.
                if (restriction.IsRestricted(interactable, interaction, actor, issuedByAI, out reason))
                {
                    return reason;
                }
            }
        }
        return reason;
    }
}
