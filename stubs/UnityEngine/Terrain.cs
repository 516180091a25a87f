// Stand-in for the Unity engine: Terrain, TerrainData and TerrainLayer (held values; a collider on the
// terrain's object is the flat ground, see Physics.cs).
namespace UnityEngine
{
    public class Terrain : Behaviour
    {
        public TerrainData terrainData { get; set; }
    }

    public class TerrainData : Object
    {
        public TerrainLayer[] terrainLayers { get; set; } = new TerrainLayer[0];
    }

    public class TerrainLayer : Object
    {
        public Texture2D diffuseTexture { get; set; }
    }
}
