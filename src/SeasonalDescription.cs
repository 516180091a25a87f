/// <summary>
/// Holds material names for each season, for the objects listed in objectsToConfigure.
/// GetMaterialNames maps Fall to the autumn list and any other unlisted season to summer.
/// GetIndoorMaterials returns the indoor list only when it has as many entries as
/// objectsToConfigure; otherwise it logs a warning and falls back to summer. All lists start empty.
/// </summary>
public class SeasonalDescription
{
    public string[] objectsToConfigure = { };
    public string[] springMaterials = { };
    public string[] summerMaterials = { };
    public string[] autumnMaterials = { };
    public string[] winterMaterials = { };
    public string[] indoorMaterials = { };
    public bool childrenHaveSeasonalDescriptions = false;

    public string[] GetMaterialNames( Season season )
    {
        switch( season )
        {
            case Season.Spring: return springMaterials;
            case Season.Summer: return summerMaterials;
            case Season.Fall: return autumnMaterials;
            case Season.Winter: return winterMaterials;
            default: return summerMaterials;
        }
    }

    public string[] GetIndoorMaterials()
    {
        if( indoorMaterials.Length != objectsToConfigure.Length )
        {
            UnityEngine.Debug.LogWarning( "SeasonalDescription indoor materials are configured incorrectly! Indoor: " + indoorMaterials.Length + ", objects: " + objectsToConfigure.Length );
            return summerMaterials;
        }
        else
            return indoorMaterials;
    }
}
