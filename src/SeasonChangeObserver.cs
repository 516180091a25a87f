/// <summary>
/// Receives the current season plus a flag telling whether it changed.
/// </summary>
public interface SeasonChangeObserver
{
	void SeasonUpdated(Season season, bool changed);
}
