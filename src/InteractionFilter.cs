/// <summary>
/// Datastructure Used to filter what kind of interactables should this interaction be connected to
/// </summary>
public struct InteractionFilter
{
    /// <summary>
    /// Resource.None, the default, is used when no resource is given.
    /// </summary>
    public Resource resource;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="resource">Resource</param>
    public InteractionFilter(Resource resource = Resource.None)
    {
        this.resource = resource;
    }
}
