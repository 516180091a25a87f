/// <summary>
/// One entry of foliage.json: the foliage id (also its prefab under Resources/Foliage) and its
/// optional seasonal materials.
/// </summary>
public class FoliageDescription
{
    public string name;
    public SeasonalDescription seasonalDescription;
}
