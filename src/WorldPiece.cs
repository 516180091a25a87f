/*
 * Holds one map piece's serialized foliage, furniture, collision boxes and biome grid.
 * `ValidateFurniture` removes furniture that repeats another item of the same name at nearly the
 * same spot, and keeps the first of each group.
 */
using System;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public class WorldPiece
{
    public string name;
    public FoliageManager.Serializable foliageManager;
    public List<Furniture.Serializable> furniture = new List<Furniture.Serializable>();
    public List<GridPoint> collisionBoxes = new List<GridPoint>();
    public Biome[,] biomes;

    public WorldPiece(string name)
    {
        this.name = name;
    }

    public void ValidateFurniture()
    {
        furniture = furniture.Distinct(new CloseFurnitureComparer()).ToList();
    }
}


class CloseFurnitureComparer : IEqualityComparer<Furniture.Serializable>
{
    public bool Equals(Furniture.Serializable x, Furniture.Serializable y)
    {
        // Squared distance below 1e-4 means closer than 0.01 units. For example, two "tree" items
        // at (1,0,2) and (1,0.005,2) differ by 2.5e-5, so they count as equal.
        return x == y || (
            x.furnitureName == y.furnitureName &&
            UnityEngine.Vector3.SqrMagnitude(x.position.toVector3() - y.position.toVector3()) < 1e-4f
        );
    }

    public int GetHashCode(Furniture.Serializable obj)
    {
        // Hashes by name only, so near-equal positions always share a bucket; hashing positions
        // would let near-duplicates slip past `Distinct`.
        return obj.furnitureName.GetHashCode();
    }
}
