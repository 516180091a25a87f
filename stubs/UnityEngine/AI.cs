// Stand-in for the Unity engine: navigation. The whole world is walkable: paths are straight lines, points
// are on the mesh where they are, and agents walk their path's corners at their speed, one step a frame.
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
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition, distance = 0f, hit = true };
            return true;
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

    // Every point is walkable already, so building changes nothing and finishes at once.
    public static class NavMeshBuilder
    {
        public static bool UpdateNavMeshData(NavMeshData data, NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds)
        {
            return true;
        }

        public static AsyncOperation UpdateNavMeshDataAsync(NavMeshData data, NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds)
        {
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
