// Stand-in for the Unity engine: Canvas (the root of a UI; nothing is drawn, so the scale stays 1).
namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public float scaleFactor { get; set; } = 1f;
    }
}
