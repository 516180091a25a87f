/// <summary>
/// Values of WorldSettings.difficulty. The game names the same three levels in two ways: Calm,
/// Exciting and Dangerous in the world settings, Easy, Normal and Hard in the rules.
/// </summary>
public static class Difficulty
{
    public const int Calm = 0;
    public const int Exciting = 1;
    public const int Dangerous = 2;

    public const int Easy = Calm;
    public const int Normal = Exciting;
    public const int Hard = Dangerous;
}
