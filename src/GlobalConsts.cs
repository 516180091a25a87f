using System.Collections.Generic;

/// <summary>
/// Build-wide constants: which save and settings versions this build can read, and its edition.
/// </summary>
public static class GlobalConsts
{
    /// <summary>
    /// This build is the free edition, which asks long-time players to support development.
    /// </summary>
    private const bool freeEdition = true;

    /// <summary>
    /// Versions whose saves and settings this build reads; includes the current version "1.0.0".
    /// </summary>
    public static List<string> GetCompatibleVersions()
    {
        return new List<string>() { "1.0.0" };
    }

    public static bool IsFreeEdition()
    {
        return freeEdition;
    }
}
