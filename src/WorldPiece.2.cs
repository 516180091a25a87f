/*
 * Holds a named piece of world data with helpers for collision lookup, furniture centering and
 * furniture de-duplication.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProceduralToolkit;

[Serializable]
public class WorldPiece
{
    public string name;
    public List<Furniture.Serializable> furniture;
    public FoliageManager.Serializable foliageManager;
    
    public List<GridPoint> collisionBoxes;

    public Biome[,] biomes;
    
    [NonSerialized] public HashSet<GridPoint> collisionBoxSet;
    
    public HashSet<GridPoint> GetCollisionBoxes()
    {
        // Built lazily from the list and not serialized, so later list edits are not reflected.
        if (collisionBoxSet == null) collisionBoxSet = collisionBoxes.ToHashSet();
        return collisionBoxSet;
    }

    public WorldPiece(string name)
    {
        this.name = name;
    }

    public GridPoint GetCenter()
    {
        var xMax = furniture.Max(x => x.position.x);
        var xMin = furniture.Min(x => x.position.x);
        var yMax = furniture.Max(x => x.position.z);
        var yMin = furniture.Min(x => x.position.z);
        
        // Midpoint of the furniture's x/z extents, truncated toward zero: x from 1 to 4 gives 2.5,
        // so 2.
        return new GridPoint((int)((xMax + xMin) / 2f), 0, (int)((yMax + yMin) / 2f));
    }

    public void ValidateFurniture()
    {
        // Distinct keeps the first item of each group the comparer deems equal.
        furniture = furniture.Distinct(new CloseFurnitureComparer()).ToList();
    }
}
