using UnityEngine;

/// <summary>
/// A datatype that combines an interactable with a position and the owner faction
/// </summary>
public struct InteractableData
{
    public Interactable interactable;
    public Vector3 position;
    public Faction ownerFaction;
    /// <summary>
    /// Defaults to false, meaning fixed.
    /// </summary>
    public bool dynamic;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="interactable">The interactable</param>
    /// <param name="position">The position of the interactable</param>
    /// <param name="ownerFaction">The faction the interactable belongs to</param>
    /// <param name="dynamic">Wheter the interactable is dynamic or fixed</param>
    public InteractableData(Interactable interactable, Vector3 position, Faction ownerFaction, bool dynamic = false)
    {
        this.interactable = interactable;
        this.position = position;
        this.ownerFaction = ownerFaction;
        this.dynamic = dynamic;
    }

    /// <summary>
    /// Overrides the position of the interactable
    /// </summary>
    /// <param name="position">New position</param>
    public void SetPosition(Vector3 position)
    {
        // On a struct this changes only the copy it is called on.
        this.position = position;
    }
}
