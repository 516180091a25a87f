/// <summary>
/// Single Escape method for menus, which reports a bool result.
/// </summary>
public interface EscapableMenu
{
	bool Escape();
}
