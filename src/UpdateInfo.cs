/// <summary>
/// The web server's answer to the update check: the newest version and where to get it.
/// </summary>
public class UpdateInfo
{
    public string currentVersion;
    public string updateURL;
}
