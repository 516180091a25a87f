using System;

/// <summary>
/// One foliage instance as saved: which foliage on which cell. Compared by value, since the
/// foliage manager keys its instances by it.
/// </summary>
[Serializable]
public class FoliageDataSaveable
{
    public GridPoint gridPoint;
    public string foliageName;

    public FoliageDataSaveable(GridPoint gridPoint, string foliageName)
    {
        this.gridPoint = gridPoint;
        this.foliageName = foliageName;
    }

    public override bool Equals(object obj)
    {
        return obj is FoliageDataSaveable other && gridPoint == other.gridPoint && foliageName == other.foliageName;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(gridPoint, foliageName);
    }
}
