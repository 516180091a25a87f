// Adds helper for effects
public class LocalizationHelper
{
    /// <summary>
    /// Private constructor prevents instances.
    /// </summary>
    private LocalizationHelper() { }
}
