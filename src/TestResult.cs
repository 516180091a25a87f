/// <summary>
/// Two test outcomes: wait a frame, or done.
/// </summary>
public enum TestResult
{
	WaitFrame,
	Done
}
