using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// First asset of a mod bundle: who made the mod and which assets and data files it adds.
/// </summary>
public class AssetBundleRegistration : ScriptableObject
{
    public string modName;
    public string modAuthor;
    public string modVersion;
    public string modURL;

    public List<GameObject> gameObjects = new List<GameObject>();
    public List<Sprite> sprites = new List<Sprite>();

    public List<TextAsset> equipment = new List<TextAsset>();
    public List<TextAsset> furniture = new List<TextAsset>();
    public List<TextAsset> localizationTexts = new List<TextAsset>();
    public List<TextAsset> appearanceVariations = new List<TextAsset>();
}
