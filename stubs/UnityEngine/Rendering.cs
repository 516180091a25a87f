// Stand-in for the Unity engine: renderers, materials, textures (with a real PNG encoder), meshes,
// fonts and particle systems. Nothing is drawn: these hold the values the game sets and reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum LightProbeUsage { Off, BlendProbes }
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum TextureDimension { Tex2D, Cube }
}

namespace UnityEngine
{
    public enum TextureFormat { RGBA32, ARGB32 }
    public enum CubemapFace { PositiveX, NegativeX, PositiveY, NegativeY, PositiveZ, NegativeZ }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class Shader : Object
    {
        // Every shader name is found: the stand-in has no shader list to miss.
        public static Shader Find(string name)
        {
            // An unknown name also gets a new shader in this stub, unlike Unity, where Shader.Find
            // returns null when no shader has that name.
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        private Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private Dictionary<string, float> floats = new Dictionary<string, float>();
        private Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        internal Material() { }
        public Material(Shader shader) { this.shader = shader; }

        // A copy, as Unity makes for a renderer's own material.
        public Material(Material source)
        {
            this.name = source.name + " (Instance)";
            this.shader = source.shader;
            this.colors = new Dictionary<string, Color>(source.colors);
            this.floats = new Dictionary<string, float>(source.floats);
            this.textures = new Dictionary<string, Texture>(source.textures);
        }

        public Shader shader { get; set; }

        // The main color is the "_Color" property, as in Unity.
        public Color color
        {
            get { return this.colors.TryGetValue("_Color", out Color c) ? c : Color.white; }
            set { this.colors["_Color"] = value; }
        }

        public void SetColor(string name, Color value) { this.colors[name] = value; }
        public void SetFloat(string name, float value) { this.floats[name] = value; }
        public void SetTexture(string name, Texture value) { this.textures[name] = value; }
    }

    public class Renderer : Component
    {
        private Material[] slots = { new Material() };
        // Materials this renderer copied for itself (a copied renderer starts with none); reading
        // `material`/`materials` copies shared ones first, so a change reaches this renderer only.
        [NonSerialized] private List<Material> own = new List<Material>();

        public bool enabled { get; set; } = true;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public int sortingOrder { get; set; }

        // World-space box around the renderer's local box.
        public Bounds bounds
        {
            get
            {
                Bounds local = this.LocalBounds();
                Matrix4x4 m = this.transform.localToWorldMatrix;
                Vector3 min = Vector3.one * float.MaxValue, max = Vector3.one * float.MinValue;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 e = local.extents;
                    Vector3 p = local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                    p = Mesh.MultiplyPoint(m, p);
                    min = Vector3.Min(min, p);
                    max = Vector3.Max(max, p);
                }
                return new Bounds((min + max) / 2f, max - min);
            }
        }

        // A MeshRenderer's box is its MeshFilter's mesh (none: a point at the object's origin).
        internal virtual Bounds LocalBounds()
        {
            MeshFilter filter = this.GetComponent<MeshFilter>();
            if (filter == null || filter.sharedMesh == null || filter.sharedMesh.vertexCount == 0)
            {
                return new Bounds(Vector3.zero, Vector3.zero);
            }
            Vector3[] v = filter.sharedMesh.vertices;
            Vector3 min = v[0], max = v[0];
            foreach (Vector3 p in v)
            {
                min = Vector3.Min(min, p);
                max = Vector3.Max(max, p);
            }
            return new Bounds((min + max) / 2f, max - min);
        }

        private Material Own(Material m)
        {
            if (m == null || this.own.Contains(m))
            {
                return m;
            }
            Material copy = new Material(m);
            this.own.Add(copy);
            return copy;
        }

        public Material material
        {
            get { return this.slots.Length == 0 ? null : this.slots[0] = this.Own(this.slots[0]); }
            set
            {
                if (this.slots.Length == 0)
                {
                    this.slots = new Material[1];
                }
                this.slots[0] = value;
            }
        }

        // Returns a copy of the array; assign it back to change the slots.
        public Material[] materials
        {
            get
            {
                this.slots = Array.ConvertAll(this.slots, this.Own);
                return (Material[])this.slots.Clone();
            }
            set { this.slots = (Material[])value.Clone(); }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Bounds localBounds { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }

        internal override Bounds LocalBounds() { return this.localBounds; }
    }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
    }

    public class Sprite : Object
    {
        // Placeholder sprites carry no image.
        public Texture2D texture { get; internal set; }
    }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
        public int anisoLevel { get; set; } = 1;
        public TextureDimension dimension { get; set; } = TextureDimension.Tex2D;
    }

    public class Texture2D : Texture
    {
        private Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// The format and mip chain are ignored in this stub, and pixels are held as full float
        /// Colors; Unity stores an RGBA32 texture at 8 bits per channel, so a color read back there
        /// is rounded.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        // Row by row from the bottom left, as in Unity; made when first used.
        internal Color[] Pixels => this.pixels ??= new Color[this.width * this.height];

        public void SetPixels(Color[] colors)
        {
            Array.Copy(colors, this.Pixels, this.Pixels.Length);
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
            {
                Array.Copy(colors, j * blockWidth, this.Pixels, (y + j) * this.width + x, blockWidth);
            }
        }

        // Wraps around, as with Unity's default wrap mode (Repeat).
        public Color GetPixel(int x, int y)
        {
            return this.Pixels[(y % this.height + this.height) % this.height * this.width + (x % this.width + this.width) % this.width];
        }

        // Copies a block of the active render target, which is blank as nothing is drawn.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            int w = Math.Min((int)source.width, this.width - destX);
            for (int j = 0; j < (int)source.height && destY + j < this.height; j++)
            {
                Array.Clear(this.Pixels, (destY + j) * this.width + destX, w);
            }
        }

        // Unity uploads the pixels to the GPU here; the stand-in has no GPU, the pixels are already held.
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        // The render target that ReadPixels reads (null: the screen).
        public static RenderTexture active { get; set; }

        /// <summary>
        /// The depth argument is ignored in this stub; Unity gives the texture a depth buffer of
        /// that many bits, with 0 meaning none.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public int antiAliasing { get; set; } = 1;
        public bool autoGenerateMips { get; set; } = true;
        public bool useMipMap { get; set; }
    }

    public class Cubemap : Texture
    {
        private readonly Color[][] faces = new Color[6][];

        private Cubemap() : this(0, TextureFormat.ARGB32, false) { }

        /// <summary>
        /// As in Texture2D here, the format and mip chain are ignored, unlike Unity, where they set
        /// how the faces are stored.
        /// </summary>
        public Cubemap(int width, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = width;
            this.dimension = TextureDimension.Cube;
        }

        public Color[] GetPixels(CubemapFace face)
        {
            Color[] p = this.faces[(int)face] ??= new Color[this.width * this.height];
            return (Color[])p.Clone();
        }
    }

    public static class ImageConversion
    {
        private static uint[] crcTable;

        // 8-bit RGBA PNG of the texture's held pixels, top row first.
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            int w = tex.width, h = tex.height;
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                byte[] row = new byte[1 + w * 4];
                for (int y = h - 1; y >= 0; y--)
                {
                    for (int x = 0; x < w; x++)
                    {
                        Color c = tex.Pixels[y * w + x];
                        row[1 + x * 4] = ToByte(c.r);
                        row[2 + x * 4] = ToByte(c.g);
                        row[3 + x * 4] = ToByte(c.b);
                        row[4 + x * 4] = ToByte(c.a);
                    }
                    z.Write(row, 0, row.Length);
                }
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            byte[] header = new byte[13];
            BigEndian(header, 0, (uint)w);
            BigEndian(header, 4, (uint)h);
            header[8] = 8; // bit depth
            header[9] = 6; // RGBA
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static byte ToByte(float v) => (byte)(Math.Clamp(v, 0f, 1f) * 255f + 0.5f);

        private static void BigEndian(byte[] b, int at, uint v)
        {
            b[at] = (byte)(v >> 24);
            b[at + 1] = (byte)(v >> 16);
            b[at + 2] = (byte)(v >> 8);
            b[at + 3] = (byte)v;
        }

        private static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] b = new byte[12 + data.Length];
            BigEndian(b, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++)
            {
                b[4 + i] = (byte)type[i];
            }
            data.CopyTo(b, 8);
            BigEndian(b, 8 + data.Length, Crc(b, 4, 4 + data.Length));
            s.Write(b);
        }

        private static uint Crc(byte[] b, int start, int count)
        {
            if (crcTable == null)
            {
                crcTable = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++)
                    {
                        c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                    }
                    crcTable[n] = c;
                }
            }
            uint crc = 0xFFFFFFFF;
            for (int i = start; i < start + count; i++)
            {
                crc = crcTable[(crc ^ b[i]) & 0xFF] ^ (crc >> 8);
            }
            return crc ^ 0xFFFFFFFF;
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public int vertexCount => this.vertices.Length;

        // Joins the meshes, each moved by its transform, into this one (one sub-mesh either way).
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes)
        {
            var verts = new List<Vector3>();
            var tris = new List<int>();
            foreach (CombineInstance ci in combine)
            {
                int first = verts.Count;
                foreach (Vector3 v in ci.mesh.vertices)
                {
                    verts.Add(MultiplyPoint(ci.transform, v));
                }
                foreach (int t in ci.mesh.triangles)
                {
                    tris.Add(first + t);
                }
            }
            this.vertices = verts.ToArray();
            this.triangles = tris.ToArray();
        }

        internal static Vector3 MultiplyPoint(Matrix4x4 m, Vector3 v)
        {
            return new Vector3(m.m00 * v.x + m.m01 * v.y + m.m02 * v.z + m.m03,
                m.m10 * v.x + m.m11 * v.y + m.m12 * v.z + m.m13,
                m.m20 * v.x + m.m21 * v.y + m.m22 * v.z + m.m23);
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public class MeshFilter : Component
    {
        private Mesh current;

        // One mesh per filter: reading `mesh` on an empty filter gives it a new one.
        public Mesh mesh
        {
            // This stub returns the filter's own mesh, the same object that sharedMesh gives.
            // Unity instead duplicates an assigned shared mesh on the first read, so edits through
            // mesh do not reach other users of the shared mesh.
            get { return this.current ??= new Mesh(); }
            set { this.current = value; }
        }

        public Mesh sharedMesh
        {
            get { return this.current; }
            set { this.current = value; }
        }
    }

    public struct CharacterInfo
    {
        public int advance { get; set; }
    }

    public class Font : Object
    {
        // A fixed-width placeholder font: each printable character is half the size wide (size 0
        // means the default size 16).
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size, FontStyle style)
        {
            info = new CharacterInfo { advance = (size > 0 ? size : 16) / 2 };
            return !char.IsControl(ch);
        }
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Font font { get; set; } = new Font();
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public float characterSize { get; set; } = 1f;
    }

    public class ParticleSystem : Component
    {
        private bool playing;

        // Stops with its object, and an inactive object does not play.
        public bool isPlaying => this.playing && this.gameObject.activeInHierarchy;

        /// <summary>
        /// Only this system is started in the stub; Unity's Play() also starts the child particle
        /// systems by default.
        /// </summary>
        public void Play() { this.playing = true; }
    }

    public class ReflectionProbe : Behaviour
    {
        public Texture customBakedTexture { get; set; }

        // Nothing is drawn, so there is no image to blend into the target.
        public static bool BlendCubemap(Texture src, Texture dst, float blend, RenderTexture target)
        {
            return true;
        }
    }
}
