/// <summary>
/// Datastructure that combines an interaction the apropriate filter for the interaction
/// </summary>
public struct InteractionWithFilter
{
    public Interaction interaction;
    public InteractionFilter filter;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="interaction">The interaction of the combination</param>
    /// <param name="filter">The filter of the combination</param>
    public InteractionWithFilter(Interaction interaction, InteractionFilter filter = new InteractionFilter())
    {
        // The filter defaults to one with Resource.None.
        this.interaction = interaction;
        this.filter = filter;
    }
}
