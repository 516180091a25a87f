/// <summary>
/// Single IsValid check that returns a bool.
/// </summary>
public interface Validatable
{
	bool IsValid();
}
