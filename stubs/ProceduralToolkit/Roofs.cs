// Stand-in for ProceduralToolkit: a plain hipped-roof builder, not a straight-skeleton algorithm.
// A rectangular footprint gets a real hipped roof (two trapezoids and two hip triangles); any
// other footprint gets a pyramid over its centroid. Footprint points are (x, z); eaves lie at y = 0.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProceduralToolkit
{
    public static class Geometry
    {
        public static bool IncidentalVertices(Vector3 a, Vector3 b)
        {
            return (a - b).sqrMagnitude < 0.0001f;
        }
    }

    public class MeshDraft
    {
        public readonly List<Vector3> vertices = new List<Vector3>();
        public readonly List<int> triangles = new List<int>();

        public void AddPolygon(List<Vector3> polygon)
        {
            int start = vertices.Count;
            vertices.AddRange(polygon);
            for (int i = 1; i < polygon.Count - 1; i++)
            {
                triangles.Add(start);
                triangles.Add(start + i);
                triangles.Add(start + i + 1);
            }
        }

        public Mesh ToMesh()
        {
            return new Mesh { vertices = vertices.ToArray(), triangles = triangles.ToArray() };
        }
    }
}

namespace ProceduralToolkit.Skeleton
{
    public class StraightSkeletonGenerator
    {
    }
}

namespace ProceduralToolkit.Buildings
{
    public enum RoofType
    {
        Flat,
        Hipped,
        Gabled
    }

    public class RoofConfig
    {
        public RoofType type = RoofType.Flat;
        public float thickness;
        public float overhang;
    }

    public abstract class ProceduralRoof
    {
        protected readonly List<Vector2> foundationPolygon;
        protected readonly RoofConfig roofConfig;
        protected readonly Color roofColor;

        protected ProceduralRoof(List<Vector2> foundationPolygon, RoofConfig roofConfig, Color roofColor)
        {
            this.foundationPolygon = foundationPolygon;
            this.roofConfig = roofConfig;
            this.roofColor = roofColor;
        }

        public abstract MeshDraft Construct(Vector2 parentLayoutOrigin, out List<List<Vector3>> finalPolygons);
    }

    public class ProceduralHippedRoof : ProceduralRoof
    {
        public ProceduralHippedRoof(List<Vector2> foundationPolygon, RoofConfig roofConfig, Color roofColor)
            : base(foundationPolygon, roofConfig, roofColor)
        {
        }

        public override MeshDraft Construct(Vector2 parentLayoutOrigin, out List<List<Vector3>> finalPolygons)
        {
            var points = foundationPolygon.Select(p => p + parentLayoutOrigin).ToList();
            float minX = points.Min(p => p.x), maxX = points.Max(p => p.x);
            float minZ = points.Min(p => p.y), maxZ = points.Max(p => p.y);
            bool rectangle = points.Count == 4 && points.All(p =>
                (Mathf.Abs(p.x - minX) < 0.001f || Mathf.Abs(p.x - maxX) < 0.001f)
                && (Mathf.Abs(p.y - minZ) < 0.001f || Mathf.Abs(p.y - maxZ) < 0.001f));
            float o = roofConfig.overhang;
            finalPolygons = rectangle
                ? HippedFaces(minX - o, maxX + o, minZ - o, maxZ + o)
                : PyramidFaces(points, o);
            var draft = new MeshDraft();
            foreach (var face in finalPolygons)
            {
                draft.AddPolygon(face);
            }
            return draft;
        }

        // 45 degree slopes: the ridge runs along the longer side at half the shorter width.
        static List<List<Vector3>> HippedFaces(float minX, float maxX, float minZ, float maxZ)
        {
            var a = new Vector3(minX, 0, minZ);
            var b = new Vector3(maxX, 0, minZ);
            var c = new Vector3(maxX, 0, maxZ);
            var d = new Vector3(minX, 0, maxZ);
            float width = maxX - minX, depth = maxZ - minZ;
            float h = Mathf.Min(width, depth) / 2;
            if (width >= depth)
            {
                var r1 = new Vector3(minX + h, h, minZ + h);
                var r2 = new Vector3(maxX - h, h, minZ + h);
                return new List<List<Vector3>>
                {
                    new List<Vector3> { a, b, r2, r1 },
                    new List<Vector3> { b, c, r2 },
                    new List<Vector3> { c, d, r1, r2 },
                    new List<Vector3> { d, a, r1 },
                };
            }
            var s1 = new Vector3(minX + h, h, minZ + h);
            var s2 = new Vector3(minX + h, h, maxZ - h);
            return new List<List<Vector3>>
            {
                new List<Vector3> { a, b, s1 },
                new List<Vector3> { b, c, s2, s1 },
                new List<Vector3> { c, d, s2 },
                new List<Vector3> { d, a, s1, s2 },
            };
        }

        static List<List<Vector3>> PyramidFaces(List<Vector2> points, float overhang)
        {
            var center = new Vector3(points.Average(p => p.x), 0, points.Average(p => p.y));
            var eaves = points.Select(p => new Vector3(p.x, 0, p.y))
                .Select(p => p + (p - center).normalized * overhang).ToList();
            var apex = center + Vector3.up * (eaves.Min(p => (p - center).magnitude) / 2);
            var faces = new List<List<Vector3>>();
            for (int i = 0; i < eaves.Count; i++)
            {
                faces.Add(new List<Vector3> { eaves[i], eaves[(i + 1) % eaves.Count], apex });
            }
            return faces;
        }
    }
}
