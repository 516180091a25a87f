/*
 * Builds, caches and applies "world pieces", the prebuilt map sections listed in three
 * `WorldCreator` name lists. The first controller reads every piece asset's raw bytes on the main
 * thread and then deserializes them all on a background thread into a static cache. Later calls to
 * `LoadWorldPiece` share that cache under a lock. `LoadAndApplyWorldPiece` replaces the current
 * foliage and furniture with a piece. `SaveWorldPiece` writes the current environment into a piece
 * asset.
 */
using System;
using System.Linq;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;


/// <summary>
/// Wraps a loaded piece together with a count of its furniture that carries an `EnemyHomeModule`.
/// </summary>
public class WorldPieceLoaded
{
    public WorldPiece worldPiece;
    public int enemyCount = 0;

    public WorldPieceLoaded(WorldPiece worldPiece)
    {
        this.worldPiece = worldPiece;
        foreach (var data in worldPiece.furniture)
        {
            // Counts each furniture item once, even if it has several enemy-home modules.
            if (data.modules.Any(x => x is EnemyHomeModule.Serializable))
            {
                enemyCount += 1;
            }
        }
    }
}

public class SaveLoadWorldPieceController : MonoBehaviour
{
    /// <summary>
    /// Guards both caches, because the background thread and main-thread callers can call
    /// `LoadWorldPiece` at the same time.
    /// </summary>
    static private readonly System.Object loadingLock = new System.Object();
    private static Dictionary<string, WorldPiece> loadedWorldPieces = new Dictionary<string, WorldPiece>();
    /// <summary>
    /// Raw asset bytes gathered on the main thread, so the background thread can deserialize
    /// without calling the Resources API.
    /// </summary>
    private static Dictionary<string, byte[]> worldPieceAssets = new Dictionary<string, byte[]>(); // for loading on mac.

    private static SaveLoadWorldPieceController instance;

    private Thread loadingThread;

    /// <summary>
    /// Only the first controller preloads. Any later one destroys its whole game object, so the
    /// shared static caches are filled once.
    /// </summary>
    void Start()
    {
        if (instance == null)
        {
            instance = this;
            foreach (var worldPieceName in GetWorldPieceNames())
            {
                string worldPath = "worldPieces/"+ worldPieceName;
                var worldAsset = Resources.Load<TextAsset>(worldPath);
                if (worldAsset == null)
                {
                    // A missing asset stops the preload here, before the loading thread starts.
                    throw new Exception("Couldn't read worldAsset: " + worldPath);
                }
                worldPieceAssets[worldPieceName] = worldAsset.bytes;
            }

            // Deserializes every piece in the background, so later requests usually hit the cache.
            loadingThread = new Thread(LoadAllWorldPieces);
            loadingThread.Start();

        }
        else
        {
            Destroy(this.gameObject);
        }
    }

    private IEnumerable<string> GetWorldPieceNames()

    {
        foreach (var name in WorldCreator.grasslandPieceNames)
        {
            yield return name;
        }
        foreach (var name in WorldCreator.forestBorderPieceNames)
        {
            yield return name;
        }
        foreach (var name in WorldCreator.deepForestPieceNames)
        {
            yield return name;
        }
    }

    private void LoadAllWorldPieces()
    {
        foreach (var name in GetWorldPieceNames())
        {
            LoadWorldPiece(name);
        }
    }
    
    /// <summary>
    /// Captures the current environment furniture, foliage, collision boxes and biome grid as a
    /// piece, and writes it to Resources/worldPieces/&lt;name&gt;.bytes.
    /// </summary>
    public void SaveWorldPiece(string name, List<GridPoint> collisionBoxes, Biome[,] biomes)
    {
        WorldPiece save = new WorldPiece(name);
        save.furniture = FurnitureFactory.GetFurnitures()
            .Where(
                x => GodMode.environmentFurnitureIds.Contains(x.furnitureName) && 
                //ENV.: Trees etc & ores
                x.IsPlaced()
            )
            .Select(x => new Furniture.Serializable(x))
            .ToList();
        print("saving " + save.furniture.Count() + " furniture");

        save.foliageManager = new FoliageManager.Serializable(GetComponent<FoliageManager>());
        save.collisionBoxes = collisionBoxes;
        save.biomes = biomes;

        BinaryFormatter bf = new BinaryFormatter();
        var filePath = Application.dataPath + "/Resources/worldPieces/" + name + ".bytes";
        FileStream file = File.Create(filePath);
        bf.Serialize(file, save);
        file.Close();
        print("Successfully saved world piece to " + filePath);
    }
    
    /// <summary>
    /// Returns the cached piece if present. Otherwise it deserializes the piece from the preloaded
    /// bytes, falling back to `Resources.Load`, and caches it. Every caller gets the same
    /// `WorldPiece` instance.
    /// </summary>
    static public WorldPiece LoadWorldPiece(string name)
    {
        WorldPiece worldPiece;
        lock (loadingLock)
        {
            if (loadedWorldPieces.ContainsKey(name))
            {
                worldPiece = loadedWorldPieces[name];
            }
            else
            {
                BinaryFormatter bf = new BinaryFormatter();

                string worldPath = "worldPieces/" + name;
                byte[] bytes = null;

                if (worldPieceAssets.ContainsKey(name))
                {
                    bytes = worldPieceAssets[name];
                }
                else
                {
                    // The fallback runs on the calling thread, and it is only reached for names
                    // that `Start` did not preload.
                    var worldAsset = Resources.Load<TextAsset>(worldPath);
                    if (worldAsset != null)
                    {
                        bytes = worldAsset.bytes;
                    }
                }

                if (bytes == null)
                {
                    throw new Exception("Couldn't load Assets/Resources/" + worldPath);
                }
                Stream stream = new MemoryStream(bytes);
                worldPiece = (WorldPiece) bf.Deserialize(stream);
                // Removes near-duplicate furniture once, before caching, so every user of the
                // cache sees the cleaned list.
                worldPiece.ValidateFurniture();
                loadedWorldPieces[name] = worldPiece;
            }
        }
        return worldPiece;
    }


    /// <summary>
    /// Clears all foliage and furniture, then rebuilds them from the piece. Biomes are applied only
    /// if the piece has them, while collision boxes are always passed on, as a set.
    /// </summary>
    public void LoadAndApplyWorldPiece(string name, GodMode godMode)
    {
        var worldPiece = LoadWorldPiece(name);
        var gameObject = GameObject.FindWithTag("WorldScripts");
        gameObject.GetComponent<FoliageManager>().ClearFoliage();

        foreach(var furniture in FurnitureFactory.GetFurnitures())
        {
            furniture.DestroyImmediate();
        }

        gameObject.GetComponent<FoliageManager>().InitFromSerializable(worldPiece.foliageManager);
        foreach (var furnitureSerial in worldPiece.furniture)
        {
            FurnitureFactory.GetFurniture(furnitureSerial, null, true);
        }
        if (worldPiece.biomes != null)
        {
            godMode.SetBiomes(worldPiece.biomes);
        }
        godMode.SetCollisionBoxes(worldPiece.collisionBoxes.ToHashSet());
    }
}
