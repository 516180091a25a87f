/// <summary>
/// Referenceable item that also supplies a colonist mood description and a float time left.
/// </summary>
public interface ColonistMoodEvent : Referenceable
{
	string GetColonistMoodDescription();

	float GetTimeLeft();
}
