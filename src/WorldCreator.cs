using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Builds the island from a seed, the same way every time for the same seed and world pieces:
/// a biome map on the 1x1 grid (sea around a noisy island, forests, resource patches), authored
/// 32x32 world pieces in some of the 32x32 chunks, trees and resources by biome, foliage, the
/// colonists' landing spot and the coast points where ships land.
/// </summary>
[RequireComponent(typeof(FoliageManager))]
public class WorldCreator : MonoBehaviour
{
    private const int pieceSize = 32;
    private const float resourceNoisePeriod = 16f;
    private const int foliageSpacing = 4;

    /// <summary>
    /// World pieces are the files Resources/worldPieces/*.bytes; the start of a file's name says
    /// which biome it belongs to. Without such files the world has no pieces.
    /// </summary>
    private static readonly string[] worldPieceNames = Resources.LoadAll<TextAsset>("worldPieces").Select(x => x.name).ToArray();
    public static List<string> grasslandPieceNames = worldPieceNames.Where(x => x.StartsWith("grassland")).ToList();
    public static List<string> forestBorderPieceNames = worldPieceNames.Where(x => x.StartsWith("forestBorder")).ToList();
    public static List<string> deepForestPieceNames = worldPieceNames.Where(x => x.StartsWith("deepForest")).ToList();

    private static readonly string[] treeNames = { "tree_01", "tree_02", "tree_03", "tree_04", "tree_05" };
    private static readonly string[] rockNames = { "rock_01", "rock_02", "rock_03", "rock_04", "rock_05" };

    public WorldCreationSettings settings = new WorldCreationSettings();
    public int seed;
    public Vector3 spawnPoint;

    private int size;
    /// <summary>
    /// Indexed [x, z] by cell; Water (0) is sea.
    /// </summary>
    private Biome[,] biomes;
    /// <summary>
    /// Cells kept free of generated trees, resources and foliage.
    /// </summary>
    private bool[,] blocked;
    private List<CoastPoint> coastPoints = new List<CoastPoint>();
    private System.Random random;

    /// <summary>
    /// A new world with a new seed.
    /// </summary>
    public void GenerateWorld()
    {
        GenerateWorld(UnityEngine.Random.Range(1, int.MaxValue), false, false);
    }

    /// <summary>
    /// smallWorld (or settings.generateSmallWorld) makes a 256 instead of a 512 unit map. A test
    /// world is a plain round island (biome Test) with nothing on it. furnitureFromSave leaves out
    /// the world's furniture, because the save or the test brings its own; foliage is not saved,
    /// so it is always made again.
    /// </summary>
    public void GenerateWorld(int seed, bool smallWorld, bool testWorld, bool furnitureFromSave = false)
    {
        this.seed = seed;
        settings.testWorld = testWorld;
        settings.Init(seed);
        random = new System.Random(seed);
        size = smallWorld || settings.generateSmallWorld ? 256 : 512;
        biomes = new Biome[size, size];
        blocked = new bool[size, size];

        MakeBiomes();
        FindSpawnPoint();
        FindCoastPoints();

        if (!testWorld)
        {
            FoliageManager foliageManager = GetComponent<FoliageManager>();
            foliageManager.Initialize();
            foliageManager.ClearFoliage();
            PlaceWorldPieces(foliageManager, !furnitureFromSave);
            PlaceNature(foliageManager, !furnitureFromSave);
            ApplySplatTexture();
        }
    }

    /// <summary>
    /// Biomes drawn darker on the terrain (forest floor) instead of grass.
    /// </summary>
    public static bool IsSplatBiome(Biome biome)
    {
        return biome == Biome.DeepForest;
    }

    /// <summary>
    /// Picks a random coast point where the boat fits in the water without touching anything but
    /// terrain and sea; the boat lies off the coast with its bow to the land.
    /// </summary>
    public bool GetLandingForShip(FurnitureDescription boatDescription, ref CoastPoint coastPoint, ref Vector3 position, ref Quaternion rotation)
    {
        float length = Mathf.Max(boatDescription.dimensionsX, boatDescription.dimensionsZ);
        foreach (CoastPoint point in coastPoints.OrderBy(x => UnityEngine.Random.Range(0f, 1f)))
        {
            Vector3 boatPos = point.center + point.normal * (length / 2f + 1f);
            bool occupied = Physics.OverlapBox(boatPos, new Vector3(length / 2f, 2f, length / 2f))
                .Any(x => !Helper.IsTerrain(x.gameObject) && !Helper.IsOcean(x.gameObject));
            if (!occupied)
            {
                coastPoint = point;
                position = boatPos;
                rotation = Quaternion.LookRotation(-point.normal);
                return true;
            }
        }
        return false;
    }

    private void MakeBiomes()
    {
        float half = size / 2f;
        for (int x = 0; x < size; x++)
        {
            for (int z = 0; z < size; z++)
            {
                // Height falls from 1 in the middle towards the map edge; noise makes the coast
                // ragged. The test island is a plain disc of radius 0.79 * half.
                float dx = (x + 0.5f - half) / half;
                float dz = (z + 0.5f - half) / half;
                float height = 1f - 1.6f * (dx * dx + dz * dz);
                if (!settings.testWorld)
                {
                    height += (Noise(x / settings.terrainNoisePeriod, z / settings.terrainNoisePeriod, 0) - 0.5f) * 2f * settings.terrainHeightMultiplier;
                }
                if (height <= 0f)
                {
                    continue;
                }
                if (settings.testWorld)
                {
                    biomes[x, z] = Biome.Test;
                    continue;
                }

                float forest = Noise(x / settings.forestNoisePeriod, z / settings.forestNoisePeriod, 1);
                Biome biome = forest > settings.forestThreshold ? Biome.DeepForest
                    : forest > settings.forestThreshold - 0.1f ? Biome.BorderForest
                    : Biome.Grassland;

                // Rare high and low spots of a third noise become resource patches.
                float resource = Noise(x / resourceNoisePeriod, z / resourceNoisePeriod, 2);
                if (resource > 0.85f)
                {
                    biome = biome == Biome.Grassland ? Biome.Stone : biome == Biome.DeepForest ? Biome.Iron : Biome.Crystal;
                }
                else if (resource < 0.15f && biome == Biome.Grassland)
                {
                    biome = Biome.Cotton;
                }
                biomes[x, z] = biome;
            }
        }
    }

    /// <summary>
    /// The open land cell nearest the map centre; the cells around it are kept clear for landing.
    /// </summary>
    private void FindSpawnPoint()
    {
        float half = size / 2f;
        spawnPoint = new Vector3(half, 0f, half);
        float best = float.MaxValue;
        for (int x = 0; x < size; x++)
        {
            for (int z = 0; z < size; z++)
            {
                float distance = (x - half) * (x - half) + (z - half) * (z - half);
                if ((biomes[x, z] == Biome.Grassland || biomes[x, z] == Biome.Test) && distance < best)
                {
                    best = distance;
                    spawnPoint = new Vector3(x + 0.5f, 0f, z + 0.5f);
                }
            }
        }
        for (int x = -8; x <= 8; x++)
        {
            for (int z = -8; z <= 8; z++)
            {
                Block((int)spawnPoint.x + x, (int)spawnPoint.z + z);
            }
        }
    }

    /// <summary>
    /// Walks in from the map edge in 72 directions to the first land; the normal points from there
    /// to the nearby sea, so ships come from open water.
    /// </summary>
    private void FindCoastPoints()
    {
        coastPoints.Clear();
        Vector3 center = new Vector3(size / 2f, 0f, size / 2f);
        for (int i = 0; i < 72; i++)
        {
            float angle = i * 5f * Mathf.PI / 180f;
            Vector3 direction = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
            for (float r = size / 2f; r > 0f; r -= 1f)
            {
                Vector3 point = center + direction * r;
                if (!IsLand(point.x, point.z))
                {
                    continue;
                }
                Vector3 normal = Vector3.zero;
                for (int dx = -3; dx <= 3; dx++)
                {
                    for (int dz = -3; dz <= 3; dz++)
                    {
                        if (!IsLand(point.x + dx, point.z + dz))
                        {
                            normal += new Vector3(dx, 0f, dz);
                        }
                    }
                }
                coastPoints.Add(new CoastPoint(point, normal.sqrMagnitude > 0f ? normal.normalized : direction));
                break;
            }
        }
    }

    /// <summary>
    /// Puts a piece of the chunk's biome into about half of the chunks that lie fully on land,
    /// except near the landing spot; pieces with enemy camps stay three chunks away from it.
    /// </summary>
    private void PlaceWorldPieces(FoliageManager foliageManager, bool createFurniture)
    {
        for (int ox = 0; ox < size; ox += pieceSize)
        {
            for (int oz = 0; oz < size; oz += pieceSize)
            {
                List<string> names = GetPieceNames(biomes[ox + pieceSize / 2, oz + pieceSize / 2]);
                if (names == null || names.Count == 0 || !IsLand(ox, oz) || !IsLand(ox + pieceSize - 1, oz) || !IsLand(ox, oz + pieceSize - 1) || !IsLand(ox + pieceSize - 1, oz + pieceSize - 1))
                {
                    continue;
                }
                string name = names[random.Next(names.Count)];
                float distance = Vector3.Distance(new Vector3(ox + pieceSize / 2f, 0f, oz + pieceSize / 2f), spawnPoint);
                if (random.NextDouble() < 0.5 || distance < pieceSize * 1.5f)
                {
                    continue;
                }
                var piece = new WorldPieceLoaded(SaveLoadWorldPieceController.LoadWorldPiece(name));
                if (piece.enemyCount > 0 && distance < pieceSize * 3)
                {
                    continue;
                }
                ApplyWorldPiece(piece.worldPiece, ox, oz, foliageManager, createFurniture);
            }
        }
    }

    private static List<string> GetPieceNames(Biome biome)
    {
        switch (biome)
        {
            case Biome.Grassland: return grasslandPieceNames;
            case Biome.BorderForest: return forestBorderPieceNames;
            case Biome.DeepForest: return deepForestPieceNames;
            default: return null;
        }
    }

    /// <summary>
    /// Pieces are made in god mode on the cells 0..31 at the origin and moved here by (ox, oz).
    /// </summary>
    private void ApplyWorldPiece(WorldPiece piece, int ox, int oz, FoliageManager foliageManager, bool createFurniture)
    {
        Vector3 offset = new Vector3(ox, 0f, oz);
        foreach (Furniture.Serializable serial in piece.furniture)
        {
            Vector3 position = serial.position.toVector3() + offset;
            if (createFurniture)
            {
                FurnitureFactory.GetFurniture(serial, new TransformClass(position, serial.rotation.toQuaternion()), true);
            }
            for (int x = -1; x <= 1; x++)
            {
                for (int z = -1; z <= 1; z++)
                {
                    Block(Mathf.FloorToInt(position.x) + x, Mathf.FloorToInt(position.z) + z);
                }
            }
        }
        foreach (FoliageDataSaveable data in piece.foliageManager.data)
        {
            foliageManager.AddFoliage(data.gridPoint.Added(ox, 0, oz), data.foliageName);
            Block(data.gridPoint.x + ox, data.gridPoint.z + oz);
        }
        foreach (GridPoint box in piece.collisionBoxes)
        {
            Block(box.x + ox, box.z + oz);
        }
        if (piece.biomes != null)
        {
            // God mode stores the map mirrored on both axes: entry [z, x] is cell (31 - x, 31 - z).
            for (int z = 0; z < pieceSize; z++)
            {
                for (int x = 0; x < pieceSize; x++)
                {
                    if (piece.biomes[z, x] != Biome.Water)
                    {
                        biomes[ox + pieceSize - 1 - x, oz + pieceSize - 1 - z] = piece.biomes[z, x];
                    }
                }
            }
        }
    }

    /// <summary>
    /// Trees in forests (one per treeDistance² cells in deep forest, half that at its border) and
    /// resources in their patches (one per crystalDistance² cells). Then foliage, at most one per
    /// foliageSpacing² block, on a random free cell of the block: the first foliage of the cell's
    /// kind of land (open or forest) whose noise is over its threshold, with its density as the
    /// chance. Foliage missing from foliage.json is left out.
    /// </summary>
    private void PlaceNature(FoliageManager foliageManager, bool createFurniture)
    {
        WorldCreationSettings s = settings;
        float treeChance = 1f / (s.treeDistance * s.treeDistance);
        float resourceChance = 1f / (s.crystalDistance * s.crystalDistance);
        for (int x = 0; x < size; x++)
        {
            for (int z = 0; z < size; z++)
            {
                string[] names = null;
                float chance = resourceChance;
                switch (biomes[x, z])
                {
                    case Biome.DeepForest: names = treeNames; chance = treeChance; break;
                    case Biome.BorderForest: names = treeNames; chance = treeChance / 2f; break;
                    case Biome.Crystal: names = new[] { "crystal" }; break;
                    case Biome.Iron: names = new[] { "ironOre" }; break;
                    case Biome.Stone: names = rockNames; break;
                    case Biome.Cotton: names = new[] { "plantCotton" }; break;
                }
                if (names == null || blocked[x, z] || random.NextDouble() >= chance)
                {
                    continue;
                }
                string name = names[random.Next(names.Length)];
                Quaternion rotation = Quaternion.Euler(0f, random.Next(360), 0f);
                blocked[x, z] = true;
                if (createFurniture)
                {
                    Furniture furniture = FurnitureFactory.GetFurniture(name, new TransformClass(new Vector3(x + 0.5f, 0f, z + 0.5f), rotation));
                    furniture.SetIsPlaced(true);
                    furniture.SetIsBuilt(true);
                }
            }
        }

        var foliageIds = new HashSet<string>(foliageManager.GetFoliageIds());
        var foliageRules = new (string name, float period, float threshold, float density, bool forest)[]
        {
            ("grass", s.grassNoisePeriod, s.grassThreshold, s.grassDensity, false),
            ("weed", s.weedNoisePeriod, s.weedThreshold, s.weedDensity, false),
            ("stone", s.stoneFoliageNoisePeriod, s.stoneFoliageThreshold, s.stoneFoliageDensity, false),
            ("twig", s.twigNoisePeriod, s.twigThreshold, s.twigDensity, true),
            ("mushroom", s.mushroomFoliageNoisePeriod, s.mushroomFoliageThreshold, s.mushroomFoliageDensity, true),
            ("farn", s.farnFoliageNoisePeriod, s.farnFoliageThreshold, s.farnFoliageDensity, true),
        };
        for (int bx = 0; bx < size; bx += foliageSpacing)
        {
            for (int bz = 0; bz < size; bz += foliageSpacing)
            {
                int x = bx + random.Next(foliageSpacing);
                int z = bz + random.Next(foliageSpacing);
                Biome biome = biomes[x, z];
                if (biome == Biome.Water || blocked[x, z])
                {
                    continue;
                }
                bool forest = biome == Biome.DeepForest || biome == Biome.BorderForest || biome == Biome.Iron || biome == Biome.Crystal;
                for (int i = 0; i < foliageRules.Length; i++)
                {
                    var rule = foliageRules[i];
                    if (rule.forest == forest && Noise(x / rule.period, z / rule.period, 3 + i) > rule.threshold && random.NextDouble() < rule.density)
                    {
                        if (foliageIds.Contains(rule.name))
                        {
                            foliageManager.AddFoliage(new GridPoint(x, 0, z), rule.name);
                        }
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Gives the terrain material the biome map: white where the ground is a splat biome.
    /// </summary>
    private void ApplySplatTexture()
    {
        var pixels = new Color[size * size];
        for (int x = 0; x < size; x++)
        {
            for (int z = 0; z < size; z++)
            {
                pixels[z * size + x] = IsSplatBiome(biomes[x, z]) ? Color.white : Color.black;
            }
        }
        var splatTexture = new Texture2D(size, size);
        splatTexture.SetPixels(pixels);
        splatTexture.Apply();
        GetComponent<SeasonManager>().terrainMaterial.SetTexture("_SplatTex", splatTexture);
    }

    private bool IsLand(float x, float z)
    {
        int cx = Mathf.FloorToInt(x);
        int cz = Mathf.FloorToInt(z);
        return cx >= 0 && cz >= 0 && cx < size && cz < size && biomes[cx, cz] != Biome.Water;
    }

    private void Block(int x, int z)
    {
        if (x >= 0 && z >= 0 && x < size && z < size)
        {
            blocked[x, z] = true;
        }
    }

    /// <summary>
    /// Smooth value noise from 0 to 1 with one random value per whole-number lattice point, fixed by
    /// the seed; layer picks an independent noise.
    /// </summary>
    private float Noise(float x, float z, int layer)
    {
        int xi = Mathf.FloorToInt(x);
        int zi = Mathf.FloorToInt(z);
        float fx = x - xi;
        float fz = z - zi;
        fx = fx * fx * (3f - 2f * fx);
        fz = fz * fz * (3f - 2f * fz);
        float a = LatticeValue(xi, zi, layer);
        float b = LatticeValue(xi + 1, zi, layer);
        float c = LatticeValue(xi, zi + 1, layer);
        float d = LatticeValue(xi + 1, zi + 1, layer);
        float bottom = a + (b - a) * fx;
        float top = c + (d - c) * fx;
        return bottom + (top - bottom) * fz;
    }

    private float LatticeValue(int x, int z, int layer)
    {
        unchecked
        {
            uint h = (uint)(x * 374761393 + z * 668265263 + layer * 1442695041 + seed * 1274126177);
            h = (h ^ (h >> 13)) * 1103515245u;
            h ^= h >> 16;
            return h / (float)uint.MaxValue;
        }
    }
}
