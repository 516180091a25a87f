/*
 * Finds .ffmod asset bundles in a mods folder under the persistent data path, reads each bundle's
 * registration asset and merges its game objects, sprites and text assets into static collections
 * shared by the game. Loading is lazy and happens once per process. Every public getter calls
 * LoadBundles first, which scans the folder and passes each matching file to LoadBundle.
 * LoadBundle decides whether the mod is a duplicate, has an incompatible version or is disabled in
 * PlayerPrefs, records a ModInfo for it in loadedMods, and only then copies its assets.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;

public struct ModInfo
{
    /// <summary>
    /// Unknown means the mod's name has no entry in compatibleModVersions, so its version was never
    /// checked.
    /// </summary>
    public enum Compatibility {Unknown, Compatible, Incompatible}

    public string name;
    public string author;
    public string version;
    public string url;

    public bool active;
    public Compatibility compatibility;

    public ModInfo(AssetBundleRegistration reg, bool active, Compatibility compatibility)
    {
        name = reg.modName;
        author = reg.modAuthor;
        version = reg.modVersion;
        url = reg.modURL;
        this.active = active;
        this.compatibility = compatibility;
    }
}

public class AssetBundleLoader : MonoBehaviour
{
    /// <summary>
    /// Maps mod names to the one version string accepted for each. Names are compared exactly, so
    /// the spaced and unspaced spellings are separate entries. A listed mod with any other version
    /// is marked Incompatible and none of its assets load.
    /// </summary>
    static readonly Dictionary<string, string> compatibleModVersions =
        new Dictionary<string, string>()
        {
            { "BronzeSupporterPackage", "1.1" },
            { "SilverSupporterPackage", "1.1" },
            { "GoldSupporterPackage", "1.1" },
            { "Bronze Supporter Package", "1.1" },
            { "Silver Supporter Package", "1.1" },
            { "Gold Supporter Package", "1.1" }
        };
    
    /// <summary>
    /// Set only after a full folder scan, so later LoadBundles calls return at once. Nothing resets
    /// it, so files added to the folder later are not picked up in this process.
    /// </summary>
    static bool bundlesLoaded = false;
    /// <summary>
    /// Keyed by asset name. When two active mods contain an asset with the same name, the one
    /// loaded later replaces the earlier one.
    /// </summary>
    static Dictionary<string, GameObject> gameObjects = new Dictionary<string, GameObject>();
    static Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

    static List<TextAsset> appearanceVariations = new List<TextAsset>();
    static List<TextAsset> equipments = new List<TextAsset>();
    static List<TextAsset> furnitures = new List<TextAsset>();
    static List<TextAsset> localizations = new List<TextAsset>();

    public static Dictionary<string, ModInfo> loadedMods { get; private set; } =
        new Dictionary<string, ModInfo>();


    public static void LoadBundles()
    {
        if(bundlesLoaded)
        {
            return;
        }

        string folder = GetModFolder();
        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
        }
        // Only files directly in the folder are scanned, not subfolders. The suffix test is
        // case-sensitive, so a file named pack.FFMOD is skipped.
        string[] files = Directory.GetFiles(folder);
        foreach (string file in files)
        {
            if (file.EndsWith(".ffmod"))
            {
                LoadBundle(file);
            }
        }

        bundlesLoaded = true;
    }


    /// <summary>
    /// Returns the mod folder path with which all .ffmod files will be loaded in
    /// Use this when installing your mods with an installation script.
    /// </summary>
    public static string GetModFolder()
    {
        return Application.persistentDataPath + "/mods";
    }

    static void LoadBundle(string path)
    {
        // load the bundle
        AssetBundle bundle = AssetBundle.LoadFromFile(path);
        if (bundle == null)
        {
            return;
        }

        // load the registration asset into the bundle
        AssetBundleRegistration registration = bundle.LoadAsset<AssetBundleRegistration>(bundle.GetAllAssetNames()[0]);
        if (registration == null)
        {
            return;
        }

        // check if this mod is already loaded
        if (loadedMods.ContainsKey(registration.modName))
        {
            return;
        }

        // check if the mod version is correct
        ModInfo.Compatibility compatibility = ModInfo.Compatibility.Unknown;
        if (compatibleModVersions.ContainsKey(registration.modName))
        {
            // Example: with a table entry of 1.1, a modVersion of 1.2 is stored as inactive and
            // Incompatible and returns here, before the PlayerPrefs check, so its preference is
            // neither read nor written.
            if(registration.modVersion != compatibleModVersions[registration.modName])
            {
                // incompatible, set false
                loadedMods[registration.modName] = new ModInfo(registration, false, ModInfo.Compatibility.Incompatible);
                return;
            }
            else
            {
                compatibility = ModInfo.Compatibility.Compatible;
            }
        }


        // check if this mod should be loaded
        bool load = true;
        // The key is mod_ followed by the mod name. Only a stored value of 0 disables the mod; a
        // missing key means enabled.
        if(PlayerPrefs.HasKey("mod_" + registration.modName) 
            && PlayerPrefs.GetInt("mod_" + registration.modName) == 0)
        {
            load = false;
        }

        // mark this mod as loaded
        loadedMods[registration.modName] = new ModInfo(registration, load, compatibility);


        // go go load un ze stuffs!
        if (!load)
        {
            return;
        }
        
        foreach (GameObject go in registration.gameObjects)
        {
            gameObjects[go.name] = go;
        }
        foreach (Sprite sprite in registration.sprites)
        {
            sprites[sprite.name] = sprite;
        }
        equipments.AddRange(registration.equipment);
        appearanceVariations.AddRange(registration.appearanceVariations);
        localizations.AddRange(registration.localizationTexts);
        furnitures.AddRange(registration.furniture);


        // save if this mod was loaded in preferences
        PlayerPrefs.SetInt("mod_" + registration.modName, load ? 1 : 0);
    }

    /// <summary>
    /// Like every getter here, this calls LoadBundles first, so the first access from anywhere
    /// triggers the folder scan. The returned list is the shared static list itself, so any change
    /// a caller makes is seen by all later callers.
    /// </summary>
    public static List<TextAsset> GetEquipment()
    {
        LoadBundles();
        return equipments;
    }
    public static GameObject GetGameObject(string name)
    {
        LoadBundles();
        if (!gameObjects.ContainsKey(name))
        {
            return null;
        }
        return gameObjects[name];
    }

    public static Sprite GetSprite(string name)
    {
        LoadBundles();
        if (!sprites.ContainsKey(name))
        {
            return null;
        }
        return sprites[name];
    }

    public static List<TextAsset> GetAppearanceVariations()
    {
        LoadBundles();
        return appearanceVariations;
    }

    public static List<TextAsset> GetLocalizations()
    {
        LoadBundles();
        return localizations;
    }

    public static List<TextAsset> GetFurnitures()
    {
        LoadBundles();
        return furnitures;
    }

    public static IEnumerable<ModInfo> GetMods()
    {
        LoadBundles();
        return loadedMods.Values;
    }
}
