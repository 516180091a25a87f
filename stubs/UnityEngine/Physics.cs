// Stand-in for the Unity engine: colliders, rigidbodies, joints and the queries of Physics. There is no
// simulation; queries test the world-space axis-aligned bounds of the enabled colliders on active objects.
// A collider on an object with a Terrain is the ground: a flat plane at the terrain's height.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode
    {
        Impulse = 1,
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        // The collider's box in the object's own space (before scale and rotation).
        internal virtual Bounds LocalBox => new Bounds(Vector3.zero, Vector3.one);

        public Bounds bounds
        {
            // The box is computed even for a disabled collider or an inactive object, unlike
            // Unity, which reports empty bounds in those cases.
            get
            {
                Transform t = transform;
                if (GetComponent<Terrain>() != null)
                {
                    return new Bounds(new Vector3(0f, t.position.y, 0f), new Vector3(2e6f, 0f, 2e6f));
                }
                Bounds local = LocalBox;
                Vector3 s = t.lossyScale;
                Quaternion r = t.rotation;
                Vector3 ex = r * new Vector3(local.extents.x * s.x, 0f, 0f);
                Vector3 ey = r * new Vector3(0f, local.extents.y * s.y, 0f);
                Vector3 ez = r * new Vector3(0f, 0f, local.extents.z * s.z);
                Vector3 extents = new Vector3(
                    Math.Abs(ex.x) + Math.Abs(ey.x) + Math.Abs(ez.x),
                    Math.Abs(ex.y) + Math.Abs(ey.y) + Math.Abs(ez.y),
                    Math.Abs(ex.z) + Math.Abs(ey.z) + Math.Abs(ez.z));
                return new Bounds(t.position + r * Vector3.Scale(local.center, s), extents * 2f);
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override Bounds LocalBox => new Bounds(center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        /// <summary>
        /// Under non-uniform scale this box stretches on each axis, unlike a Unity sphere collider,
        /// which scales its radius by the largest scale component.
        /// </summary>
        internal override Bounds LocalBox => new Bounds(center, Vector3.one * (2f * radius));
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        // Axis of the capsule: 0 = x, 1 = y, 2 = z.
        public int direction { get; set; } = 1;

        internal override Bounds LocalBox
        {
            get
            {
                float d = 2f * radius, h = Math.Max(height, d);
                return new Bounds(center, new Vector3(direction == 0 ? h : d, direction == 1 ? h : d, direction == 2 ? h : d));
            }
        }
    }

    // The mesh is not known here, so the collider is the unit box of its object.
    public class MeshCollider : Collider
    {
        public bool convex { get; set; }
    }

    public class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;
        public float angularDrag { get; set; } = 0.05f;
        public bool isKinematic { get; set; }
        public Vector3 velocity { get; set; }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (!isKinematic)
            {
                // The velocity changes at once here, unlike Unity, which applies the impulse
                // during the next physics step; the mode argument is ignored and always acts as
                // Impulse.
                velocity += force / mass;
            }
        }
    }

    public struct SoftJointLimit
    {
        public float limit { get; set; }
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody { get; set; }
        public Vector3 anchor { get; set; }
        public Vector3 connectedAnchor { get; set; }
        public bool autoConfigureConnectedAnchor { get; set; } = true;
    }

    public class CharacterJoint : Joint
    {
        public bool enableProjection { get; set; }
        public SoftJointLimit lowTwistLimit { get; set; }
        public SoftJointLimit highTwistLimit { get; set; }
        public SoftJointLimit swing1Limit { get; set; }
        public SoftJointLimit swing2Limit { get; set; }
    }

    public static class Physics
    {
        private const int IgnoreRaycastLayer = 2;

        // Colliders sit in a grid of cells by their bounds, taken anew each frame and as colliders
        // appear (Unity too syncs moved transforms to physics once a step).
        private const float Cell = 8f;
        private static readonly Dictionary<(int, int), List<Collider>> grid = new Dictionary<(int, int), List<Collider>>();
        private static readonly List<Collider> wide = new List<Collider>();
        private static int known;
        private static int builtFrame = -1;
        private static int minX, minZ, maxX, maxZ;

        private static void Sync()
        {
            List<Collider> all = Engine.colliders;
            if (builtFrame != Time.frameCount || all.Count < known)
            {
                grid.Clear();
                wide.Clear();
                known = 0;
                builtFrame = Time.frameCount;
                minX = minZ = int.MaxValue;
                maxX = maxZ = int.MinValue;
            }
            for (; known < all.Count; known++)
            {
                Collider c = all[known];
                if (!c || !c.gameObject.activeInHierarchy) continue;
                Bounds b = c.bounds;
                int x0 = CellOf(b.min.x), x1 = CellOf(b.max.x), z0 = CellOf(b.min.z), z1 = CellOf(b.max.z);
                if (x1 - x0 > 64 || z1 - z0 > 64)
                {
                    wide.Add(c);
                    continue;
                }
                minX = Math.Min(minX, x0); maxX = Math.Max(maxX, x1); minZ = Math.Min(minZ, z0); maxZ = Math.Max(maxZ, z1);
                for (int x = x0; x <= x1; x++)
                {
                    for (int z = z0; z <= z1; z++)
                    {
                        if (!grid.TryGetValue((x, z), out List<Collider> list)) grid[(x, z)] = list = new List<Collider>();
                        list.Add(c);
                    }
                }
            }
        }

        private static int CellOf(float v) => (int)Math.Floor(Math.Clamp(v, -1e6f, 1e6f) / Cell);

        // The live, enabled colliders in the cells of an x-z rectangle, and the wide ones.
        private static HashSet<Collider> Near(float x0, float z0, float x1, float z1, HashSet<Collider> found = null)
        {
            found ??= new HashSet<Collider>(wide);
            for (int x = Math.Max(CellOf(x0), minX); x <= Math.Min(CellOf(x1), maxX); x++)
            {
                for (int z = Math.Max(CellOf(z0), minZ); z <= Math.Min(CellOf(z1), maxZ); z++)
                {
                    if (grid.TryGetValue((x, z), out List<Collider> list)) found.UnionWith(list);
                }
            }
            found.RemoveWhere(c => !c || !c.enabled || !c.gameObject.activeInHierarchy);
            return found;
        }

        // The colliders near a ray, walked in half-cell steps across the grid.
        private static HashSet<Collider> Along(Ray ray, float maxDistance)
        {
            Sync();
            var found = new HashSet<Collider>(wide);
            float flat = MathF.Sqrt(ray.direction.x * ray.direction.x + ray.direction.z * ray.direction.z);
            float cx = ray.origin.x - (minX + maxX) * Cell / 2, cz = ray.origin.z - (minZ + maxZ) * Cell / 2;
            float length = flat < 1e-6f ? 0f : Math.Min(maxDistance * flat, (Math.Max(maxX - minX, maxZ - minZ) + 2) * Cell * 1.5f + MathF.Sqrt(cx * cx + cz * cz));
            Vector3 step = flat < 1e-6f ? Vector3.zero : new Vector3(ray.direction.x, 0, ray.direction.z) / flat * (Cell / 2);
            Vector3 p = ray.origin;
            for (float walked = 0f; ; walked += Cell / 2)
            {
                Vector3 q = p + step;
                Near(Math.Min(p.x, q.x), Math.Min(p.z, q.z), Math.Max(p.x, q.x), Math.Max(p.z, q.z), found);
                if (walked >= length) return found;
                p = q;
            }
        }

        // Hits in no particular order; a collider the ray starts inside is not hit.
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in Along(ray, maxDistance))
            {
                if (c.gameObject.layer != IgnoreRaycastLayer && Enter(c.bounds, ray, out float t) && t <= maxDistance)
                {
                    hits.Add(new RaycastHit { collider = c, point = ray.origin + ray.direction * t, distance = t });
                }
            }
            return hits.ToArray();
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance)
        {
            return RaycastAll(new Ray(origin, direction), maxDistance);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = RaycastAll(ray, maxDistance).OrderBy(h => h.distance).FirstOrDefault();
            return hitInfo.collider != null;
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents)
        {
            Bounds box = new Bounds(center, halfExtents * 2f);
            Sync();
            return Near(box.min.x, box.min.z, box.max.x, box.max.z).Where(c => c.bounds.Intersects(box)).ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            Sync();
            return Near(position.x - radius, position.z - radius, position.x + radius, position.z + radius).Where(c =>
            {
                Bounds b = c.bounds;
                Vector3 closest = Vector3.Max(b.min, Vector3.Min(b.max, position));
                return (closest - position).sqrMagnitude <= radius * radius;
            }).ToArray();
        }

        // Slab test: the distance at which the ray enters the box.
        private static bool Enter(Bounds b, Ray ray, out float enter)
        {
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            Vector3 lo = b.min, hi = b.max;
            for (int i = 0; i < 3; i++)
            {
                float o = ray.origin[i], d = ray.direction[i];
                if (Math.Abs(d) < 1e-9f)
                {
                    if (o < lo[i] || o > hi[i])
                    {
                        enter = 0f;
                        return false;
                    }
                    continue;
                }
                float t1 = (lo[i] - o) / d, t2 = (hi[i] - o) / d;
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            enter = near;
            return near >= 0f && near <= far;
        }
    }
}
