/// <summary>
/// Exposes a long identifier through GetID.
/// </summary>
public interface Referenceable
{
	long GetID();
}
