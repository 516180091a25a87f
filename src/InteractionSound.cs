/// <summary>
/// Struct holding a single sound name string.
/// </summary>
public struct InteractionSound
{
	public string soundName;
}
