/// <summary>
/// Holder for save and load helpers shared through "using static"; none are left, the code lives in
/// SaveLoadController.
/// </summary>
public static class SaveLoadHandler
{
}
