/*
 * An equality comparer for GridPoint keys that defers to the type's own == operator and
 * GetHashCode.
 */
using System;
using System.Collections.Generic;

[Serializable]
public struct GridPointComparer : IEqualityComparer<GridPoint>
{
    public bool Equals(GridPoint x, GridPoint y)
    {
        return x == y;
    }

    public int GetHashCode(GridPoint obj)
    {
        return obj.GetHashCode();
    }
}
