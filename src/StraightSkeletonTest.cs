/*
 * Builds a hipped roof object from a footprint outline. ProceduralToolkit constructs the roof
 * mesh, and the resulting face polygons are turned into ridge lines covered with scaled copies of
 * a ridge prefab. SpawnRoof calls BuildRidgeBetween for each ridge line, which clones pieces
 * through GetRidgeFromTemplate. Vec3Order gives each edge a fixed endpoint order so that shared
 * edges can be removed as duplicates. Roof and ridge materials follow the current season.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using LitJson;
using ProceduralToolkit;
using ProceduralToolkit.Buildings;
using ProceduralToolkit.Skeleton;

using System.Globalization;

public class StraightSkeletonTest : MonoBehaviour
{
    StraightSkeletonGenerator generator;
    List<List<Vector2>> finalPolygons = new List<List<Vector2>>();

    void Start ()
    {
    }

    /// <summary>
    /// Removes parentheses and spaces and parses with the invariant culture, so "(1.5, -2)" yields
    /// (1.5, -2) whatever the system's decimal separator. The input needs at least two
    /// comma-separated parts.
    /// </summary>
    static Vector2 StringToVec2(string str)
    {
        str = str.Replace("(", "").Replace(")", "").Replace(" ", "");
        float x = float.Parse(str.Split(',')[0], CultureInfo.InvariantCulture.NumberFormat);
        float y = float.Parse(str.Split(',')[1], CultureInfo.InvariantCulture.NumberFormat);
        return new Vector2(x, y);
    }

    public static GameObject SpawnRoof(List<Vector2> polygons)
    {
        RoofConfig roofConfig = new RoofConfig();
        roofConfig.overhang = 0.3f;
        roofConfig.thickness = 0.1f;
        roofConfig.type = RoofType.Hipped;
        

        ProceduralRoof roof = new ProceduralHippedRoof(polygons, roofConfig, Color.white);
        List<List<Vector3>> finalPolygons;
         
        Mesh mesh = roof.Construct(Vector2.zero, out finalPolygons).ToMesh();

        GameObject roofGo = new GameObject("proceduralRoof");
        Material roofMaterial = ConstructionManager.GetRoofMaterial(SeasonManager.GetCurrentSeason());
        roofGo.AddComponent<MeshRenderer>().material = roofMaterial;
        roofGo.AddComponent<MeshFilter>().mesh = mesh;
        roofGo.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

        // BUILD RIDGES
        GameObject ridge0Template = Resources.Load<GameObject>("Construction/roofRidges/roof0Ridge");
        List<Pair<Vector3, Vector3>> ridgeLines = new List<Pair<Vector3, Vector3>>();

        // take all polygons and turn it into line segments
        foreach (var polygon in finalPolygons)
        {
            for (int i = 0; i < polygon.Count(); i++)
            {
                Vector3 a = polygon[i];
                Vector3 b = polygon[(i + 1) % polygon.Count]; //so that we also get the line segment from last to first

                //now sort them so that they are equal for a to b and b to a. this is necessary for removing doubles
                if (Vec3Order(a) < Vec3Order(b))
                {
                    ridgeLines.Add(new Pair<Vector3, Vector3>(a, b));
                }
                else
                {
                    ridgeLines.Add(new Pair<Vector3, Vector3>(b, a));
                }
            }
        }
        // remove all line segments which are at the roof level
        // remove all double line elements
        for (int i = 0; i < ridgeLines.Count; i++)
        {
            Pair<Vector3, Vector3> left = ridgeLines[i];
            // Edges with both ends below 0.001 lie at the base height of the generated mesh and
            // get no ridge. After a removal, i steps back so the edge that shifted into this slot
            // is not skipped.
            if (left.first.y < 0.001f && left.second.y < 0.001f)
            {
                ridgeLines.RemoveAt(i);
                i--;
                continue;
            }

            for (int j = i + 1; j < ridgeLines.Count; j++)
            {
                // Duplicates are matched end to end in stored order, which works because every
                // edge was put in Vec3Order order above. The first copy is kept.
                if (Geometry.IncidentalVertices(left.first, ridgeLines[j].first) 
                    && Geometry.IncidentalVertices(left.second, ridgeLines[j].second))
                {
                    ridgeLines.RemoveAt(j);
                    j--;
                }
            }
        }

        foreach (Pair<Vector3, Vector3> ridgeLine in ridgeLines)
        {
            BuildRidgeBetween(
                ridge0Template, 
                roofGo.transform, 
                ridgeLine.first + Vector3.up * roofConfig.thickness, 
                ridgeLine.second + Vector3.up * roofConfig.thickness );
        }
        // The ridge pieces were placed in world space before this move, but as children they shift
        // up with the roof.
        roofGo.transform.position = new Vector3(0, 2.3f, 0);
        
        return roofGo;
    }

    /// <summary>
    /// Covers segment a to b with whole pieces of the template, counted from the template's x
    /// extent and then stretched to fill the length exactly. Example: a segment 2.4 long with
    /// 1.0-long pieces gives count 2, each piece 1.2 long and scaled 1.2 on x. A segment shorter
    /// than half a piece rounds to 0 and gets no pieces.
    /// </summary>
    public static void BuildRidgeBetween(GameObject ridgeTemplate, Transform parent, Vector3 a, Vector3 b)
    {
        float length = (a - b).magnitude;
        float ridgeLength = Helper.GetBounds(ridgeTemplate).size.x;
        int count = Mathf.RoundToInt(length / ridgeLength);
        Vector3 dir = (b - a) / count; 

        List<GameObject> ridges = new List<GameObject>();
        for (int i = 0; i < count; i++)
        {
            GameObject ridge = GetRidgeFromTemplate(ridgeTemplate, parent);
            Vector3 p1 = a + dir * i;
            Vector3 p2 = a + dir * (i + 1);


            ridge.transform.position = (p1 + p2) / 2;
            ridge.transform.localScale = new Vector3((p1 - p2).magnitude / ridgeLength, 1, 1);
            // LookRotation aims the z axis along the segment. The extra 90 degrees about y turns
            // the piece so that its x axis, the one measured and scaled above, lies along the
            // segment.
            ridge.transform.rotation = 
                Quaternion.LookRotation(p1 - p2, Vector3.up) 
                * Quaternion.Euler(0, 90, 0);
            ridges.Add(ridge);
        }

    }

    /// <summary>
    /// Clones the template under the parent. Every child renderer gets sorting order 20, no light
    /// probes, no shadows and the seasonal ridge material.
    /// </summary>
    static GameObject GetRidgeFromTemplate(GameObject ridgeTemplate, Transform parent)
    {
        GameObject result = GameObject.Instantiate(ridgeTemplate, parent);
        result.name = "roofRidge";
        foreach (GameObject child in Helper.GetAllChildren(result))
        {
            if (child.GetComponent<MeshRenderer>() != null)
            {
                child.GetComponent<MeshRenderer>().sortingOrder = 20;
                child.GetComponent<MeshRenderer>().lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
                child.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                child.GetComponent<MeshRenderer>().material =
                ConstructionManager.GetRoofRidgeMaterial(SeasonManager.GetCurrentSeason());
            }
        }
        return result;
    }

    /// <summary>
    /// Sort key that weights y by 1000 and z by 0.0001, so height decides first, then x, then z.
    /// Example: (0,1,0) gives 1000 and (2,0,0) gives 2, so that edge is stored from (2,0,0) to
    /// (0,1,0) whichever way it was walked.
    /// </summary>
    private static float Vec3Order(Vector3 vec)
    {
        return vec.y * 1000f + vec.x + vec.z * 0.0001f;
    }

    /// <summary>
    /// Merges every MeshFilter under the given objects into one mesh in world coordinates, with
    /// submeshes merged into one, and logs vertex counts. The new object gets a renderer but no
    /// material.
    /// </summary>
    static GameObject CombineRidges(List<GameObject> ridges)
    {
        MeshFilter[] meshFilters = ridges
            .SelectMany(x => x.GetComponentsInChildren<MeshFilter>())
            .ToArray();
        CombineInstance[] combine = new CombineInstance[meshFilters.Length];
        
        int i = 0;
        while (i < meshFilters.Length)
        {
            combine[i].mesh = meshFilters[i].sharedMesh;
            print("combine vertices: " + combine[i].mesh.vertexCount);
            combine[i].transform = meshFilters[i].transform.localToWorldMatrix;

            i++;
        }
        GameObject ridgeGo = new GameObject("roofRidge");
        ridgeGo.AddComponent<MeshFilter>().mesh = new Mesh();
        ridgeGo.GetComponent<MeshFilter>().mesh.CombineMeshes(combine, true);
         
        
        print("total Vertex count: " + ridgeGo.GetComponent<MeshFilter>().mesh.vertexCount);
        ridgeGo.AddComponent<MeshRenderer>();

        return ridgeGo;
    }


    void Update ()
    {
	
	}
}
