using System;
using UnityEngine;

/// <summary>
/// One cell corner of the 1x1 building grid. Compared by value, so it works as a set or dictionary
/// key; y is kept but the grid is flat, so it is 0 everywhere in the game.
/// </summary>
[Serializable]
public class GridPoint
{
    public int x;
    public int y;
    public int z;

    public GridPoint(int x, int y, int z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    /// <summary>
    /// Snaps a world position to the nearest grid corner, e.g. x = 2.7 gives 3.
    /// </summary>
    public GridPoint(Vector3 position) : this(Mathf.RoundToInt(position.x), 0, Mathf.RoundToInt(position.z))
    {
    }

    /// <summary>
    /// With cellContaining the point's cell is taken instead, e.g. x = 2.7 gives 2.
    /// </summary>
    public GridPoint(Vector3 position, bool cellContaining) : this(
        cellContaining ? Mathf.FloorToInt(position.x) : Mathf.RoundToInt(position.x), 0,
        cellContaining ? Mathf.FloorToInt(position.z) : Mathf.RoundToInt(position.z))
    {
    }

    public GridPoint Added(int x, int y, int z)
    {
        return new GridPoint(this.x + x, this.y + y, this.z + z);
    }

    public GridPoint copy()
    {
        return new GridPoint(x, y, z);
    }

    /// <summary>
    /// The cell's corner in world space.
    /// </summary>
    public Vector3 worldPos()
    {
        return new Vector3(x, y, z);
    }

    /// <summary>
    /// The middle of the cell that starts at this corner.
    /// </summary>
    public Vector3 worldPosCentered()
    {
        return new Vector3(x + 0.5f, y, z + 0.5f);
    }

    /// <summary>
    /// Key for the wall and floor dictionaries: x in the high half, z below it, both shifted one bit
    /// up, so hashes are always even and "hash + 1" (the second wall at a point) never meets a
    /// neighbour's hash.
    /// </summary>
    public ulong getHash()
    {
        return ((ulong)(uint)x << 33) | ((ulong)(uint)z << 1);
    }

    public override bool Equals(object obj)
    {
        return obj is GridPoint other && x == other.x && y == other.y && z == other.z;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(x, y, z);
    }

    public static bool operator ==(GridPoint a, GridPoint b)
    {
        return a is null ? b is null : a.Equals(b);
    }

    public static bool operator !=(GridPoint a, GridPoint b)
    {
        return !(a == b);
    }
}
