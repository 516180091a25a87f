// Stand-in for the Unity engine: Resources, TextAsset and AssetBundle. Text files under
// Engine.resourcesPath are TextAssets; art is a blank placeholder named after its path (a prefab
// the start program registered with Engine.RegisterPlaceholder where the code needs its parts).
// An AssetBundle is a zip file whose entries are its assets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly string[] textExtensions = { ".json", ".txt", ".bytes", ".csv", "" };
        private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        // A text file if there is one, else the prefab at that path.
        public static Object Load(string path) => (Object)LoadText(path) ?? LoadPrefab(path);

        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) == typeof(TextAsset)) return LoadText(path) as T;
            if (typeof(T) == typeof(GameObject)) return LoadPrefab(path) as T;
            if (typeof(T) == typeof(Object)) return Load(path) as T;
            return (T)Cached(typeof(T).FullName + ":" + path, () => Blank(typeof(T), LastPart(path)));
        }

        // Prefabs: the registered placeholders under the folder; TextAssets: the files in it; other
        // art: a blank asset for each file in it (e.g. the empty placeholder clips in SFX/).
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string prefix = path.TrimEnd('/') + "/";
            if (typeof(T) == typeof(GameObject))
            {
                return Engine.placeholders.Keys.Where(k => k.StartsWith(prefix, StringComparison.Ordinal)).Select(LoadPrefab).OfType<T>().ToArray();
            }
            string dir = Path.Combine(Engine.resourcesPath, path);
            if (!Directory.Exists(dir)) return new T[0];
            return Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => typeof(T) == typeof(TextAsset)
                    ? (T)(Object)new TextAsset(File.ReadAllBytes(f)) { name = Path.GetFileNameWithoutExtension(f) }
                    : Load<T>(prefix + Path.GetFileNameWithoutExtension(f))).ToArray();
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object => new ResourceRequest { asset = Load<T>(path), isDone = true };

        private static TextAsset LoadText(string path)
        {
            foreach (string ext in textExtensions)
            {
                string file = Path.Combine(Engine.resourcesPath, path + ext);
                if (File.Exists(file)) return new TextAsset(File.ReadAllBytes(file)) { name = LastPart(path) };
            }
            return null;
        }

        private static GameObject LoadPrefab(string path) => (GameObject)Cached("GameObject:" + path, () => BuildPrefab(path));

        // The registered placeholder for the path, or a blank prefab named after it.
        internal static GameObject BuildPrefab(string path)
        {
            Engine.placeholders.TryGetValue(path, out Func<GameObject> build);
            return Engine.CreateAsset(build ?? (() => new GameObject(LastPart(path))));
        }

        internal static Object Blank(Type type, string name)
        {
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            return asset;
        }

        private static Object Cached(string key, Func<Object> make)
        {
            if (!cache.TryGetValue(key, out Object asset) || !asset) cache[key] = asset = make();
            return asset;
        }

        private static string LastPart(string path) => path.Substring(path.LastIndexOf('/') + 1);

        internal static void ClearCache() { cache.Clear(); }
    }

    public class TextAsset : Object
    {
        private readonly byte[] data;

        internal TextAsset(byte[] bytes) { this.data = bytes; }

        public byte[] bytes => this.data;

        // Decoded as UTF-8, a byte order mark dropped.
        public string text => new StreamReader(new MemoryStream(this.data), Encoding.UTF8, true).ReadToEnd();
    }

    // A plain bundle: a zip file whose entries are the assets.
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>();
        private readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) return null;
            var bundle = new AssetBundle { name = Path.GetFileNameWithoutExtension(path) };
            using (ZipArchive zip = ZipFile.OpenRead(path))
            {
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    if (entry.Name == "") continue;
                    using (Stream s = entry.Open())
                    {
                        var ms = new MemoryStream();
                        s.CopyTo(ms);
                        bundle.entries[entry.FullName] = ms.ToArray();
                    }
                }
            }
            return bundle;
        }

        public string[] GetAllAssetNames() => this.entries.Keys.Select(k => k.ToLowerInvariant()).ToArray();

        // By entry path or by file name without extension, ignoring case.
        public T LoadAsset<T>(string name) where T : Object => (T)this.LoadAsset(typeof(T), name);

        // A ScriptableObject entry is JSON: its fields by name, a list of assets as entry names.
        private Object LoadAsset(Type type, string name)
        {
            string key = this.entries.Keys.FirstOrDefault(k => k.Equals(name, StringComparison.OrdinalIgnoreCase)
                || Path.GetFileNameWithoutExtension(k).Equals(name, StringComparison.OrdinalIgnoreCase));
            if (key == null) return null;
            string cacheKey = type.FullName + ":" + key;
            if (!this.loaded.TryGetValue(cacheKey, out Object asset))
            {
                string shortName = Path.GetFileNameWithoutExtension(key);
                if (type.IsAssignableFrom(typeof(TextAsset))) asset = new TextAsset(this.entries[key]) { name = shortName };
                else if (type == typeof(GameObject)) asset = Resources.BuildPrefab(shortName);
                else asset = Resources.Blank(type, shortName);
                this.loaded[cacheKey] = asset;
                if (asset is ScriptableObject) this.Fill(asset, this.entries[key]);
            }
            return type.IsInstanceOfType(asset) ? asset : null;
        }

        private void Fill(Object asset, byte[] json)
        {
            using JsonDocument doc = JsonDocument.Parse(json);
            foreach (JsonProperty p in doc.RootElement.EnumerateObject())
            {
                FieldInfo f = asset.GetType().GetField(p.Name, BindingFlags.Public | BindingFlags.Instance);
                if (f == null) continue;
                if (f.FieldType == typeof(string)) f.SetValue(asset, p.Value.GetString());
                else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                {
                    var list = (IList)Activator.CreateInstance(f.FieldType);
                    foreach (JsonElement item in p.Value.EnumerateArray()) list.Add(this.LoadAsset(f.FieldType.GetGenericArguments()[0], item.GetString()));
                    f.SetValue(asset, list);
                }
            }
        }
    }
}
