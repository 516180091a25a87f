/// <summary>
/// Datastructure that combines an interactable with a distance
/// </summary>
public struct InteractableWithDist
{
    public Interactable interactable;
    /// <summary>
    /// Squared distance, so compare it against squared ranges.
    /// </summary>
    public float squareDist;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="interactable">The interactable</param>
    /// <param name="squareDist">The distance to the interactable</param>
    public InteractableWithDist(Interactable interactable, float squareDist)
    {
        this.interactable = interactable;
        this.squareDist = squareDist;
    }
}
