using System;

/// <summary>
/// Restricts interaction to only be available depending on if a character is inside or outside of the building
/// </summary>
[System.Serializable]
public class InteractionRestrictionOutside : InteractionRestriction
{
    /// <summary>
    /// true means the interaction must happen outside, false means inside.
    /// </summary>
    private bool outside; // Is it restricted if the actor is outside or restricted if the actor is inside

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="outside">Is it restricted if the actor is outside or restricted if the actor is inside</param>
    public InteractionRestrictionOutside(bool outside)
    {
        this.outside = outside;
    }

    /// <summary>
    /// Returns the restriction status for the actor
    /// </summary>
    public override bool IsRestricted(Interactable interactable, Interaction interaction, HumanAI actor, bool issuedByAI, out string reason)
    {
        if (outside)
        {
            reason = "Needs to be done outside";
        }
        else
        {
            reason = "Needs to be done inside";
        }
        // The scene is searched by the tag "WorldScripts" on every call, and the object there must
        // carry a ConstructionManager; the interactable's position is tested, not the actor's.
        return outside == UnityEngine.GameObject.FindWithTag("WorldScripts").GetComponent<ConstructionManager>().IsInRoom(interactable.GetWorldPosition());
    }
}
