/// <summary>
/// Difficulty levels as compared against WorldSettings.difficulty; same values as Difficulty.
/// </summary>
public static class GameDifficulty
{
    public const int Easy = Difficulty.Easy;
    public const int Normal = Difficulty.Normal;
    public const int Hard = Difficulty.Hard;
}
