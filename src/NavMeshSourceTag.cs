/*
 * Lets scene objects contribute geometry to the navmesh. While a tag is enabled, its mesh filter,
 * box descriptions and terrain sit in shared static lists, and disabling the tag removes them. A
 * change in enabled state marks NavMeshHandler dirty, and Collect turns the lists into build
 * sources on each rebuild. The negative execution order runs these callbacks ahead of scripts with
 * the default order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

[DefaultExecutionOrder(-200)]
public class NavMeshSourceTag : MonoBehaviour
{
    public static List<MeshFilter> m_Meshes = new List<MeshFilter>();
    public static List<BoxDescription> m_BoxDescriptions = new List<BoxDescription>();
    public static List<Terrain> m_Terrains = new List<Terrain>();

    public MeshFilter meshFilter;
    public Terrain terrain;
    public List<BoxDescription> boxDescriptions;
    /// <summary>
    /// Tracks whether this tag's entries were last added or last removed, so that only a change
    /// between the two marks the navmesh dirty.
    /// </summary>
    bool wasEnabled = false;

    void OnEnable()
    {

        if (meshFilter != null)
        {
            m_Meshes.Add(this.meshFilter);
        }

        if (boxDescriptions != null)
        {            
            m_BoxDescriptions.AddRange(boxDescriptions);
        }

        if (terrain != null)
        {
            m_Terrains.Add(terrain);
        }

        if (wasEnabled != this.enabled)
            NavMeshHandler.SetNavMeshDirty();

        wasEnabled = true;
    }

    // Quick hack for updating values for Build Editor
    public void CustomUpdate()
    {
        // Removing and then re-adding picks up the current field values. When the tag is enabled,
        // the re-add marks the navmesh dirty, because OnDisable has just cleared wasEnabled.
        OnDisable();
        if (enabled)
            OnEnable();
    }

    void OnDisable()
    {
        if (meshFilter != null)
        {
            m_Meshes.Remove(this.meshFilter);
        }

        if (boxDescriptions != null)
        {
            // Removes every list entry that is one of this tag's boxes, duplicates included;
            // matching is by reference, since the class defines no equality.
            m_BoxDescriptions.RemoveAll(x => boxDescriptions.Contains(x));
        }

        if (terrain != null)
        {
            m_Terrains.Remove(terrain);
        }

        if (wasEnabled != this.enabled)
            NavMeshHandler.SetNavMeshDirty();

        wasEnabled = false;
    }

    public class BoxDescription
    {
        public Vector3 center; // Box center coordinates
        public Vector3 size;   // Box size
        public Transform tf;

        public BoxDescription(Vector3 center, Vector3 size, Transform tf)
        {
            this.center = center;
            this.size = size;
            this.tf = tf;
        }
    }

    /// <summary>
    /// Rebuilds the given list in place from the three registries; destroyed objects and filters
    /// without a mesh are skipped.
    /// </summary>
    public static void Collect(ref List<NavMeshBuildSource> sources)
    {
        sources.Clear();
        for (var i = 0; i < m_Meshes.Count; ++i)
        {
            var filter = m_Meshes[i];
            if (filter == null) continue;

            var mesh = filter.sharedMesh;
            if (mesh == null) continue;

            var s = new NavMeshBuildSource();
            s.shape = NavMeshBuildSourceShape.Mesh;
            s.sourceObject = mesh;
            s.transform = filter.transform.localToWorldMatrix;
            s.area = 1;
            sources.Add(s);
        }

        for (var i = 0; i < m_BoxDescriptions.Count; ++i)
        {
            var filter = m_BoxDescriptions[i];
            if (filter == null) continue;

            NavMeshBuildSource s = new NavMeshBuildSource();
            s.shape = NavMeshBuildSourceShape.Box;
            s.size = filter.size;

            // Rotates the local center into world space. A transform at (10, 0, 0) turned 90
            // degrees about Y, with center (1, 0, 0), puts the box at (10, 0, -1); scale comes
            // from localScale only.
            s.transform = Matrix4x4.TRS(filter.tf.position + filter.tf.rotation * filter.center, filter.tf.rotation, filter.tf.localScale);
            s.area = 1;

            sources.Add(s);

            // Boxes larger than one unit in x or z also get a modifier box of the same shape; size
            // (2, 1, 1) gets both, while (1, 5, 1) gets only the plain box.
            if (s.size.x > 1 || s.size.z > 1)
            {
                s = new NavMeshBuildSource();
                s.shape = NavMeshBuildSourceShape.ModifierBox;
                s.size = filter.size;
    
                s.transform = Matrix4x4.TRS(filter.tf.position + filter.tf.rotation * filter.center, filter.tf.rotation, filter.tf.localScale);
                s.area = 1;

                sources.Add(s);
            }
        }

        for (var i = 0; i < m_Terrains.Count; ++i)
        {
            var t = m_Terrains[i];
            if (t == null) continue;

            var s = new NavMeshBuildSource();
            s.shape = NavMeshBuildSourceShape.Terrain;
            s.sourceObject = t.terrainData;
            // Terrain system only supports translation - so we pass
            // translation only to back-end
            s.transform = Matrix4x4.TRS(
                t.transform.position,
                Quaternion.identity,
                Vector3.one);
            s.area = 0; //walkable

            sources.Add(s);
        }
    }
}
