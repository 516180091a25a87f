/// <summary>
/// An amount of one resource, as a cost to pay or an amount given back.
/// </summary>
public class ResourceCost
{
    public Resource resource;
    public int cost;

    public ResourceCost( Resource resource, int cost )
    {
        this.resource = resource;
        this.cost = cost;
    }
}
