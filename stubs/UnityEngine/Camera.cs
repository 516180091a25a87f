// Stand-in for the Unity engine: Camera and Gizmos. Nothing is drawn. Every camera projects straight down:
// a world point lands at (W/2 + dx * k, H/2 + dz * k) on the screen, dx/dz measured from the camera and
// k = PixelsPerUnit, with the camera's height above the point as depth; ScreenPointToRay inverts this exactly.
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
    }

    public enum RenderingPath
    {
        Forward = 1,
    }

    public class Camera : Behaviour
    {
        public const float PixelsPerUnit = 20f;

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public int cullingMask { get; set; } = -1;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public RenderingPath renderingPath { get; set; } = RenderingPath.Forward;
        public RenderTexture targetTexture { get; set; }
        public bool useOcclusionCulling { get; set; } = true;

        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main => Engine.AllLive<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 cam = transform.position;
            return new Vector3(Screen.width / 2f + (position.x - cam.x) * PixelsPerUnit, Screen.height / 2f + (position.z - cam.z) * PixelsPerUnit, cam.y - position.y);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 s = WorldToScreenPoint(position);
            return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z);
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector3 cam = transform.position;
            return new Ray(new Vector3(cam.x + (pos.x - Screen.width / 2f) / PixelsPerUnit, cam.y, cam.z + (pos.y - Screen.height / 2f) / PixelsPerUnit), new Vector3(0f, -1f, 0f));
        }

        public bool RenderToCubemap(Cubemap cubemap) => true;

        public void Render()
        {
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawIcon(Vector3 center, string name, bool allowScaling)
        {
        }
    }
}
