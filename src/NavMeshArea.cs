/// <summary>
/// Navigation areas set up for the project's navmesh, by index. Colonists walk every area but 3
/// (wall climbing links), goblins every area but 4, so they cannot pass doors and windows.
/// </summary>
public enum NavMeshArea
{
    Furniture = 4
}
