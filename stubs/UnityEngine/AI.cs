// Stand-in for the Unity engine: navigation. The world is walkable but for the not-walkable boxes the
// mesh was built from: paths are straight lines, a point is on the mesh unless inside such a box, and
// agents walk their path's corners at their speed, one step a frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus
    {
        PathComplete = 0,
    }

    public enum ObstacleAvoidanceType
    {
        NoObstacleAvoidance = 0,
        GoodQualityObstacleAvoidance = 3,
    }

    public enum NavMeshBuildSourceShape
    {
        Mesh = 0,
        Terrain = 1,
        Box = 2,
        ModifierBox = 5,
    }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public float distance { get; set; }
        public bool hit { get; set; }
    }

    public class NavMeshPath
    {
        public Vector3[] corners { get; internal set; } = new Vector3[0];
        public NavMeshPathStatus status { get; internal set; }
    }

    public struct OffMeshLinkData
    {
        public Vector3 startPos { get; internal set; }
        public Vector3 endPos { get; internal set; }
        public OffMeshLink offMeshLink { get; internal set; }
    }

    public static class NavMesh
    {
        // The mesh keeps an agent's radius off each box, as the engine's mesh is shrunk by it.
        internal const float AgentRadius = 0.2f, AgentHeight = 2f;

        // The nearest point within maxDistance that is not inside an obstacle of the meshes built by
        // the active surfaces. Obstacles are their world-space axis-aligned bounds, as colliders are
        // in Physics.cs. The nearest free point lies where the sides of the boxes within reach (or
        // the point's own lines) cross, so those are tried, reaching wider until one is free.
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            Vector3 p = sourcePosition;
            List<NavMeshData> meshes = Engine.AllLive<NavMeshSurface>().Where(s => s.navMeshData != null).Select(s => s.navMeshData).ToList();
            hit = new NavMeshHit { position = p, distance = float.PositiveInfinity };
            for (float reach = 0f; ; reach = Math.Min(Math.Max(2f * reach, 1f), maxDistance))
            {
                List<Bounds> near = meshes.SelectMany(m => m.Near(p, reach)).Where(b => Gap(b, p) <= reach && p.y >= b.min.y - AgentHeight && p.y < b.max.y).ToList();
                IEnumerable<float> xs = near.SelectMany(b => new[] { b.min.x - 1e-3f, b.max.x + 1e-3f }).Append(p.x);
                List<float> zs = near.SelectMany(b => new[] { b.min.z - 1e-3f, b.max.z + 1e-3f }).Append(p.z).ToList();
                foreach (Vector3 q in xs.SelectMany(x => zs.Select(z => new Vector3(x, p.y, z))))
                {
                    float d = Vector3.Distance(p, q);
                    if (d < hit.distance && d <= reach && !near.Any(b => q.x > b.min.x && q.x < b.max.x && q.z > b.min.z && q.z < b.max.z))
                    {
                        hit = new NavMeshHit { position = q, distance = d, hit = true };
                    }
                }
                if (hit.hit || reach >= maxDistance) return hit.hit;
            }
        }

        // How far the point is from the box, across the ground.
        private static float Gap(Bounds b, Vector3 p)
        {
            float dx = Math.Max(0f, Math.Max(b.min.x - p.x, p.x - b.max.x)), dz = Math.Max(0f, Math.Max(b.min.z - p.z, p.z - b.max.z));
            return (float)Math.Sqrt(dx * dx + dz * dz);
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.corners = new[] { sourcePosition, targetPosition };
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        // Corners still to reach, the next first.
        private List<Vector3> corners = new List<Vector3>();
        private Vector3 target;

        public float speed { get; set; } = 3.5f;
        public int areaMask { get; set; } = -1;
        public bool autoRepath { get; set; } = true;
        public bool autoTraverseOffMeshLink { get; set; } = true;
        public int avoidancePriority { get; set; } = 50;
        public ObstacleAvoidanceType obstacleAvoidanceType { get; set; } = ObstacleAvoidanceType.GoodQualityObstacleAvoidance;
        public bool isStopped { get; set; }
        public Vector3 velocity { get; set; }
        public bool isOnNavMesh => true;
        public bool isOnOffMeshLink => false;
        public OffMeshLinkData currentOffMeshLinkData => default;
        public bool hasPath => corners.Count > 0;
        public Vector3 destination => hasPath ? target : transform.position;

        // The path from where the agent stands through the corners still ahead; no corners without a path.
        public NavMeshPath path => new NavMeshPath { corners = hasPath ? corners.Prepend(transform.position).ToArray() : new Vector3[0] };

        public bool SetDestination(Vector3 target)
        {
            corners = new List<Vector3> { target };
            this.target = target;
            return true;
        }

        // The path's first corner is its start, where the agent stands.
        public bool SetPath(NavMeshPath path)
        {
            corners = path.corners.Skip(1).ToList();
            target = hasPath ? corners[corners.Count - 1] : transform.position;
            return hasPath;
        }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            corners.Clear();
            velocity = Vector3.zero;
            return true;
        }

        public void CompleteOffMeshLink()
        {
        }

        private void OnDisable()
        {
            corners.Clear();
            velocity = Vector3.zero;
        }

        // Walks speed * deltaTime along the corners, facing the way it goes.
        private void Update()
        {
            velocity = Vector3.zero;
            if (isStopped || !hasPath || Time.deltaTime <= 0f)
            {
                return;
            }
            Vector3 start = transform.position, pos = start;
            float step = speed * Time.deltaTime;
            while (hasPath && step > 0f)
            {
                Vector3 toCorner = corners[0] - pos;
                float d = toCorner.magnitude;
                if (d <= step)
                {
                    pos = corners[0];
                    corners.RemoveAt(0);
                    step -= d;
                }
                else
                {
                    pos += toCorner * (step / d);
                    step = 0f;
                }
            }
            velocity = (pos - start) / Time.deltaTime;
            Vector3 flat = new Vector3(velocity.x, 0f, velocity.z);
            if (flat.sqrMagnitude > 1e-6f)
            {
                transform.rotation = Quaternion.LookRotation(flat);
            }
            transform.position = pos;
        }
    }

    public class NavMeshObstacle : Behaviour
    {
    }

    public class OffMeshLink : Behaviour
    {
        public Transform startTransform { get; set; }
        public Transform endTransform { get; set; }
        public float costOverride { get; set; } = -1f;
        public int area { get; set; }
        public bool autoUpdatePositions { get; set; }
    }

    public class NavMeshData : Object
    {
        // The not-walkable boxes it was built from, widened by the agent's radius, and for each
        // 8-unit square of the ground the boxes over it.
        internal List<Bounds> obstacles = new List<Bounds>();
        internal Dictionary<(int, int), List<int>> cells = new Dictionary<(int, int), List<int>>();

        internal static int Cell(float v) => (int)Math.Floor(Math.Clamp(v, -1e6f, 1e6f) / 8f);

        // The boxes over the squares within radius of p.
        internal IEnumerable<Bounds> Near(Vector3 p, float radius)
        {
            var found = new HashSet<int>();
            for (int x = Cell(p.x - radius); x <= Cell(p.x + radius); x++)
            {
                for (int z = Cell(p.z - radius); z <= Cell(p.z + radius); z++)
                {
                    if (cells.TryGetValue((x, z), out List<int> list)) found.UnionWith(list);
                }
            }
            return found.Select(i => obstacles[i]);
        }
    }

    public struct NavMeshBuildSettings
    {
    }

    public struct NavMeshBuildSource
    {
        public NavMeshBuildSourceShape shape { get; set; }
        public Vector3 size { get; set; }
        public Matrix4x4 transform { get; set; }
        public Object sourceObject { get; set; }
        public int area { get; set; }
    }

    // Building keeps the data's not-walkable boxes (area 1) and finishes at once.
    public static class NavMeshBuilder
    {
        public static bool UpdateNavMeshData(NavMeshData data, NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds)
        {
            data.obstacles = sources.Where(s => s.shape == NavMeshBuildSourceShape.Box && s.area == 1).Select(s =>
            {
                Matrix4x4 m = s.transform;
                Vector3 extents = new Vector3(
                    Mathf.Abs(m.m00) * s.size.x + Mathf.Abs(m.m01) * s.size.y + Mathf.Abs(m.m02) * s.size.z,
                    Mathf.Abs(m.m10) * s.size.x + Mathf.Abs(m.m11) * s.size.y + Mathf.Abs(m.m12) * s.size.z,
                    Mathf.Abs(m.m20) * s.size.x + Mathf.Abs(m.m21) * s.size.y + Mathf.Abs(m.m22) * s.size.z) * 0.5f;
                return new Bounds(new Vector3(m.m03, m.m13, m.m23), 2f * extents + new Vector3(2f * NavMesh.AgentRadius, 0f, 2f * NavMesh.AgentRadius));
            }).ToList();
            data.cells = new Dictionary<(int, int), List<int>>();
            for (int i = 0; i < data.obstacles.Count; i++)
            {
                Bounds b = data.obstacles[i];
                for (int x = NavMeshData.Cell(b.min.x); x <= NavMeshData.Cell(b.max.x); x++)
                {
                    for (int z = NavMeshData.Cell(b.min.z); z <= NavMeshData.Cell(b.max.z); z++)
                    {
                        if (!data.cells.TryGetValue((x, z), out List<int> list)) data.cells[(x, z)] = list = new List<int>();
                        list.Add(i);
                    }
                }
            }
            // An agent the new mesh has an obstacle under goes to the nearest free point, as the
            // engine keeps its agents on a mesh that changes under them.
            foreach (NavMeshAgent agent in Engine.AllLive<NavMeshAgent>().Where(a => a.enabled))
            {
                if (NavMesh.SamplePosition(agent.transform.position, out NavMeshHit hit, float.PositiveInfinity, agent.areaMask)) agent.transform.position = hit.position;
            }
            return true;
        }

        public static AsyncOperation UpdateNavMeshDataAsync(NavMeshData data, NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds)
        {
            UpdateNavMeshData(data, buildSettings, sources, localBounds);
            return new AsyncOperation { isDone = true };
        }
    }

    public class NavMeshSurface : MonoBehaviour
    {
        public Vector3 center { get; set; } = new Vector3(0f, 2f, 0f);
        public Vector3 size { get; set; } = new Vector3(10f, 10f, 10f);
        public bool ignoreNavMeshAgent { get; set; } = true;
        public bool ignoreNavMeshObstacle { get; set; } = true;
        public NavMeshData navMeshData { get; set; }

        public NavMeshBuildSettings GetBuildSettings() => new NavMeshBuildSettings();
    }

    public class NavMeshModifier : MonoBehaviour
    {
        public bool overrideArea { get; set; }
        public int area { get; set; }
    }
}
