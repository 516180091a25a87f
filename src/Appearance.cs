using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// How a human looks: Randomize picks the looks, Apply puts them on an avatar model (the world
/// avatar and the portrait copy, which may be null for humans without a portrait). Saved with the
/// human, so subclasses keep their choices in serializable fields.
/// </summary>
[Serializable]
public abstract class Appearance
{
    /// <summary>
    /// Prefab names of the hats a colonist can wear, filled by Init.
    /// </summary>
    public static string[] possibleHats;

    private static readonly string[] defaultHats = { "WilhelmHat0", "WilhelmHat1", "WilhelmHat2", "WilhelmHat3" };

    /// <summary>
    /// The built-in hats plus those of the mods: each appearance variation file of a mod is JSON
    /// like { "hats": ["prefabName", ...] }, the prefabs coming from the mod's bundle.
    /// </summary>
    public static void Init()
    {
        possibleHats = defaultHats.Concat(AssetBundleLoader.GetAppearanceVariations().SelectMany(x => JObject.Parse(x.text)["hats"].Values<string>())).ToArray();
    }

    public abstract void Randomize(Gender gender);

    public abstract void Apply(GameObject gameObject);

    /// <summary>
    /// Corrects the model once the human's equipment is known; nothing to correct by default.
    /// </summary>
    public virtual void Validate(GameObject gameObject, bool hasClothingEquipment)
    {
    }

    /// <summary>
    /// Hides the parts of the base model that worn clothing covers; a model without separate parts
    /// keeps everything shown.
    /// </summary>
    public virtual void SetBaseModelVisibility(ClothingEquipmentDescription.ObjectHideMode objectHideMode, GameObject gameObject)
    {
    }
}
