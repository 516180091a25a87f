using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random = UnityEngine.Random;

/// <summary>
/// Shared helpers: text substitution, random choices, cost texts, and queries on game objects.
/// </summary>
public static class Helper
{
    #region Text

    /// <summary>
    /// Replaces every %key% in text by its value, then the gender words of the gender dictionary
    /// (e.g. %he%) by the words for the given gender.
    /// </summary>
    public static string SubstituteText(this string text, Dictionary<string, string> substitutions, Gender gender = Gender.Male)
    {
        return Substitute(text, substitutions, gender);
    }

    public static string SubstituteText(this string text, Pair<string, string> substitution, Gender gender = Gender.Male)
    {
        return SubstituteText(text, new Pair<string, string>[] { substitution }, gender);
    }

    public static string SubstituteText(this string text, Pair<string, string>[] substitutions, Gender gender = Gender.Male)
    {
        return Substitute(text, substitutions.Select(x => new KeyValuePair<string, string>(x.first, x.second)), gender);
    }

    private static string Substitute(string text, IEnumerable<KeyValuePair<string, string>> substitutions, Gender gender)
    {
        foreach (var substitution in substitutions)
        {
            text = text.Replace("%" + substitution.Key + "%", substitution.Value);
        }
        // The gender dictionary is only looked up while placeholders are left.
        if (text.Contains('%'))
        {
            foreach (var substitution in Localization.GetGenderDict(gender))
            {
                text = text.Replace("%" + substitution.Key + "%", substitution.Value);
            }
        }
        return text;
    }

    /// <summary>
    /// "5 Wood": the amount and the display name of the resource.
    /// </summary>
    public static string GetResourceCostString(Resource resource, int amount)
    {
        return amount + " " + GameState.GetDisplayNameOfResource(resource);
    }

    /// <summary>
    /// All costs in one line, e.g. "5 Wood, 2 Stone".
    /// </summary>
    public static string GetResourceCostString(IEnumerable<ResourceCost> costs)
    {
        return string.Join(", ", costs.Select(x => GetResourceCostString(x.resource, x.cost)));
    }

    public static string GetResourceCostString(Dictionary<Resource, int> costs, int factor = 1)
    {
        return string.Join(", ", costs.Select(x => GetResourceCostString(x.Key, x.Value * factor)));
    }

    /// <summary>
    /// A readable key name: "Alpha1" gives "1", "LeftShift" gives "Left Shift".
    /// </summary>
    public static string GetKeyCodeName(KeyCode keyCode)
    {
        string name = keyCode.ToString();
        if (name.StartsWith("Alpha"))
        {
            return name.Substring(5);
        }
        return Regex.Replace(name, "(?<=[a-z])(?=[A-Z0-9])", " ");
    }

    public static T GetEnumFromString<T>(string name, T defaultValue) where T : struct, Enum
    {
        T value;
        return Enum.TryParse(name, true, out value) ? value : defaultValue;
    }

    #endregion

    #region Random

    /// <summary>
    /// A uniformly chosen element, or the default value for an empty sequence.
    /// </summary>
    public static T RandomElement<T>(this IEnumerable<T> source)
    {
        var list = source as IList<T> ?? source.ToList();
        return list.Count == 0 ? default(T) : list[Random.Range(0, list.Count)];
    }

    public static T GetRandom<T>(List<T> list)
    {
        return list.RandomElement();
    }

    /// <summary>
    /// An index chosen with the given weights, e.g. { 20, 80 } gives 1 four times out of five.
    /// </summary>
    public static int GetChoiceFromProbabilities(int[] probabilities)
    {
        int roll = Random.Range(0, probabilities.Sum());
        for (int i = 0; i < probabilities.Length - 1; i++)
        {
            roll -= probabilities[i];
            if (roll < 0)
            {
                return i;
            }
        }
        return probabilities.Length - 1;
    }

    /// <summary>
    /// All items in a random order where heavier items tend to come first: each place is drawn
    /// from the remaining items with their weights.
    /// </summary>
    public static List<T> ShuffleWithProbability<T>(this List<Pair<T, float>> itemsWithProbability)
    {
        var remaining = new List<Pair<T, float>>(itemsWithProbability);
        var result = new List<T>();
        while (remaining.Count > 0)
        {
            float roll = Random.Range(0f, remaining.Sum(x => x.second));
            int i = 0;
            while (i < remaining.Count - 1 && (roll -= remaining[i].second) >= 0)
            {
                i++;
            }
            result.Add(remaining[i].first);
            remaining.RemoveAt(i);
        }
        return result;
    }

    /// <summary>
    /// Rounds up or down at random so that the average stays the value: 2.3 gives 3 three times
    /// out of ten, else 2.
    /// </summary>
    public static int RandomToInt(float value)
    {
        int floor = Mathf.FloorToInt(value);
        return floor + (Random.Range(0f, 1f) < value - floor ? 1 : 0);
    }

    #endregion

    #region Game objects

    /// <summary>
    /// The object itself and all its descendants.
    /// </summary>
    public static IEnumerable<GameObject> GetAllChildren(this GameObject go)
    {
        yield return go;
        for (int i = 0; i < go.transform.childCount; i++)
        {
            foreach (GameObject child in go.transform.GetChild(i).gameObject.GetAllChildren())
            {
                yield return child;
            }
        }
    }

    /// <summary>
    /// The nearest T on the object or its parents; go is set to the object holding it, or null
    /// when there is none.
    /// </summary>
    public static T GetComponentInHierarchy<T>(ref GameObject go) where T : class
    {
        while (go != null)
        {
            T component = go.GetComponent<T>();
            if (component != null)
            {
                return component;
            }
            go = go.transform.parent == null ? null : go.transform.parent.gameObject;
        }
        return default(T);
    }

    /// <summary>
    /// World bounds of all renderers of the object and its children.
    /// </summary>
    public static Bounds GetBounds(GameObject go)
    {
        Renderer[] renderers = go.GetComponentsInChildren<Renderer>();
        if (renderers.Length == 0)
        {
            return new Bounds(go.transform.position, Vector3.zero);
        }
        Bounds bounds = renderers[0].bounds;
        foreach (Renderer renderer in renderers)
        {
            bounds.Encapsulate(renderer.bounds);
        }
        return bounds;
    }

    /// <summary>
    /// Objects outside go whose colliders overlap the colliders of go or its children.
    /// </summary>
    public static List<GameObject> GetCollidingObjects(GameObject go)
    {
        Collider[] own = go.GetComponentsInChildren<Collider>();
        return own.SelectMany(x => Physics.OverlapBox(x.bounds.center, x.bounds.extents))
            .Select(x => x.gameObject)
            .Where(x => !own.Any(o => o.gameObject == x))
            .Distinct()
            .ToList();
    }

    /// <summary>
    /// The terrain is the object with the Terrain component.
    /// </summary>
    public static bool IsTerrain(GameObject go)
    {
        return go.GetComponent<Terrain>() != null;
    }

    /// <summary>
    /// The ocean is the water object coloured by WaterColorManager.
    /// </summary>
    public static bool IsOcean(GameObject go)
    {
        return go.GetComponent<WaterColorManager>() != null;
    }

    /// <summary>
    /// Whether the ground seen from above the point is terrain rather than ocean.
    /// </summary>
    public static bool IsPointOverTerrain(Vector3 point)
    {
        var ground = Physics.RaycastAll(new Ray(point + Vector3.up * 100f, -Vector3.up))
            .Where(x => IsTerrain(x.collider.gameObject) || IsOcean(x.collider.gameObject))
            .OrderBy(x => x.distance)
            .ToList();
        return ground.Count > 0 && IsTerrain(ground[0].collider.gameObject);
    }

    /// <summary>
    /// Whether a solid collider lies on the line between from and to, not counting the two
    /// objects taking part and what ignore accepts.
    /// </summary>
    public static bool IsAnythingInWayOfInteraction(Vector3 from, Vector3 to, GameObject self, GameObject target, Predicate<GameObject> ignore = null)
    {
        Vector3 direction = to - from;
        return Physics.RaycastAll(from, direction.normalized, direction.magnitude).Any(hit =>
        {
            GameObject hitObject = hit.collider.gameObject;
            return !hit.collider.isTrigger && !IsPartOf(hitObject, self) && !IsPartOf(hitObject, target) && (ignore == null || !ignore(hitObject));
        });
    }

    private static bool IsPartOf(GameObject go, GameObject owner)
    {
        for (Transform t = go.transform; owner != null && t != null; t = t.parent)
        {
            if (t.gameObject == owner)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Random walkable places within distance of position, lazily, up to 30 tries.
    /// </summary>
    public static IEnumerable<Vector3> GetNearbyPositionsOnFloor(Vector3 position, float distance)
    {
        for (int i = 0; i < 30; i++)
        {
            Vector3 offset = new Vector3(Random.Range(-distance, distance), 0f, Random.Range(-distance, distance));
            NavMeshHit hit;
            if (offset.sqrMagnitude <= distance * distance && NavMesh.SamplePosition(position + offset, out hit, 1f, -1))
            {
                yield return hit.position;
            }
        }
    }

    /// <summary>
    /// The screen rectangle between two mouse positions, in viewport coordinates, with the depth
    /// range of the camera.
    /// </summary>
    public static Bounds GetViewportBounds(Camera camera, Vector3 start, Vector3 end)
    {
        Vector3 a = new Vector3(start.x / Screen.width, start.y / Screen.height, camera.nearClipPlane);
        Vector3 b = new Vector3(end.x / Screen.width, end.y / Screen.height, camera.farClipPlane);
        Vector3 min = Vector3.Min(a, b);
        Vector3 max = Vector3.Max(a, b);
        return new Bounds((min + max) / 2f, max - min);
    }

    /// <summary>
    /// Whether the pointer is over a visible pixel of the image (screen-space UI). An image
    /// without a texture counts as opaque everywhere.
    /// </summary>
    public static bool IsClickOnImageOverOpaque(GameObject go, PointerEventData eventData)
    {
        Image image = go.GetComponent<Image>();
        RawImage rawImage = go.GetComponent<RawImage>();
        Texture2D texture = (rawImage != null ? rawImage.texture : (image.sprite == null ? null : image.sprite.texture)) as Texture2D;
        if (texture == null)
        {
            return true;
        }
        RectTransform rectTransform = (RectTransform)go.transform;
        Rect rect = rectTransform.rect;
        Vector3 scale = rectTransform.lossyScale;
        float u = ((eventData.position.x - rectTransform.position.x) / scale.x - rect.x) / rect.width;
        float v = ((eventData.position.y - rectTransform.position.y) / scale.y - rect.y) / rect.height;
        return texture.GetPixel(Mathf.FloorToInt(u * texture.width), Mathf.FloorToInt(v * texture.height)).a > 0.1f;
    }

    /// <summary>
    /// Binds a skinned mesh made for the same rig to the bones of armatureRoot, matched by name.
    /// </summary>
    public static void ApplySkinnedRendererBonesToArmature(SkinnedMeshRenderer renderer, Transform armatureRoot)
    {
        var bonesByName = new Dictionary<string, Transform>();
        foreach (Transform bone in armatureRoot.GetComponentsInChildren<Transform>())
        {
            bonesByName[bone.name] = bone;
        }
        renderer.bones = renderer.bones.Select(x => bonesByName.GetValue(x.name, x)).ToArray();
        if (renderer.rootBone != null)
        {
            renderer.rootBone = bonesByName.GetValue(renderer.rootBone.name, renderer.rootBone);
        }
    }

    /// <summary>
    /// Puts the materials of the season (or the indoor ones) on the parts named in the
    /// description, loaded from Resources/ScriptableMaterials. With childrenHaveSeasonalDescriptions
    /// each direct child "name (n)" also gets the seasonal description of furniture "name".
    /// </summary>
    public static void SetSeasonToObject(this GameObject go, SeasonalDescription seasonalDescription, Season season, bool isInside = false)
    {
        if (seasonalDescription == null)
        {
            return;
        }
        string[] materials = isInside ? seasonalDescription.GetIndoorMaterials() : seasonalDescription.GetMaterialNames(season);
        List<GameObject> parts = go.GetAllChildren().ToList();
        for (int i = 0; i < seasonalDescription.objectsToConfigure.Length; i++)
        {
            Material material = Resources.Load<Material>("ScriptableMaterials/" + materials[i]);
            foreach (GameObject part in parts.Where(x => x.name == seasonalDescription.objectsToConfigure[i]))
            {
                Renderer renderer = part.GetComponent<Renderer>();
                if (renderer != null)
                {
                    renderer.material = material;
                }
            }
        }
        if (seasonalDescription.childrenHaveSeasonalDescriptions)
        {
            for (int i = 0; i < go.transform.childCount; i++)
            {
                GameObject child = go.transform.GetChild(i).gameObject;
                string childName = child.name;
                int pos = childName.IndexOf('(');
                if (pos > 0)
                {
                    childName = childName.Substring(0, pos - 1);
                }
                FurnitureDescription childDescription = FurnitureFactory.GetFurnitureDescription(childName);
                if (childDescription != null)
                {
                    child.SetSeasonToObject(childDescription.seasonalDescription, season, isInside);
                }
            }
        }
    }

    #endregion
}
