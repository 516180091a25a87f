/*
 * Saves and loads the base world: its foliage and the environment furniture listed in
 * `GodMode.environmentFurnitureIds`. `Save` writes them to a `.bytes` file under the project's
 * Resources folder. `Load` reads such a file back as a `TextAsset`. Foliage is always restored,
 * but the furniture is spawned only when a new world is being created.
 */
using System;
using System.Linq;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

[RequireComponent(typeof(FoliageManager))]
[RequireComponent(typeof(WorldCreator))]
public class SaveLoadWorldController : MonoBehaviour
{

    void Awake()
    {
    }

    public void Save()
    {
        SaveWorld save = new SaveWorld();
        save.foliageManager = new FoliageManager.Serializable(GetComponent<FoliageManager>());
        save.furnitures = FurnitureFactory.GetFurnitures()
            .Where(
                x => GodMode.environmentFurnitureIds.Contains(x.furnitureName) &&
                     //Trees etc
                     x.IsPlaced()
            )
            .Select(x => new Furniture.Serializable(x))
            .ToList();

        print("saving foliages: " + save.foliageManager.data.Count());
        print("saving furnitures: " + save.furnitures.Count());

        BinaryFormatter bf = new BinaryFormatter();
        // Writes under `Application.dataPath`, which is where the Resources folder read by `Load`
        // lives.
        var filePath = Application.dataPath + "/Resources/rimsimWorld.bytes";
        FileStream file = File.Create(filePath);
        bf.Serialize(file, save);
        file.Close();
        print("Successfully saved world to " + filePath);
    }

    /// <summary>
    /// `worldName` is a Resources path without extension, such as "rimsimWorld" for the file `Save`
    /// writes.
    /// </summary>
    public void Load(string worldName)
    {
        BinaryFormatter bf = new BinaryFormatter();
        Stream stream = new MemoryStream(Resources.Load<TextAsset>(worldName).bytes);
        SaveWorld save = (SaveWorld) bf.Deserialize(stream);
        GetComponent<FoliageManager>().InitFromSerializable(save.foliageManager);

        // Loaded games re-create their furniture from the save file, so the world's own furniture
        // is added only for new worlds.
        if (GameState.Instance.creatingNewWorld)
        {
            foreach (var furnitureSerial in save.furnitures)
            {
                FurnitureFactory.GetFurniture(furnitureSerial, null, true);
            }
        }
    }
}

[Serializable]
internal class SaveWorld
{
    public FoliageManager.Serializable foliageManager;
    public List<Furniture.Serializable> furnitures;
}
