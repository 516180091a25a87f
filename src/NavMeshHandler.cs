/*
 * Keeps a NavMeshSurface's data rebuilt from the sources registered by NavMeshSourceTag. Start
 * builds it synchronously. After that, SetNavMeshDirty only sets a flag, and Update starts an
 * asynchronous rebuild once the previous one has finished.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class NavMeshHandler : MonoBehaviour
{
    List<NavMeshBuildSource> sources = new List<NavMeshBuildSource>();

    /// <summary>
    /// Set in Start; dirty requests made before any Start are dropped.
    /// </summary>
    static NavMeshHandler instance;

    public void Update()
    {
        if (isDirty && (buildingOp == null || buildingOp.isDone))
        {
            BuildNavMeshAsync();
        }
    }

    void Start()
    {
        instance = this;
        navMeshSurface.ignoreNavMeshAgent = true;
        navMeshSurface.ignoreNavMeshObstacle = true;

        BuildNavMeshNow();
    }

    public NavMeshSurface navMeshSurface;
    public static void SetNavMeshDirty()
    {
        if (instance != null)
        {
            instance.isDirty = true;
        }
    }

    void BuildNavMeshNow()
    {
        if (buildingOp != null && !buildingOp.isDone) return;

        NavMeshSourceTag.Collect(ref sources);
        var bounds = new Bounds(navMeshSurface.center, Abs(navMeshSurface.size));

        NavMeshBuilder.UpdateNavMeshData(navMeshSurface.navMeshData, navMeshSurface.GetBuildSettings(), sources, bounds);
    }

    // Construct and
    // build the Scene's NavMesh object asynchronously.
    bool isDirty;
    AsyncOperation buildingOp;
    void BuildNavMeshAsync()
    {
        if (buildingOp != null && !buildingOp.isDone) return;

        NavMeshSourceTag.Collect(ref sources);
        var bounds = new Bounds(navMeshSurface.center, Abs(navMeshSurface.size));
        // Cleared before the build starts, so changes made during the build trigger another build
        // afterwards.
        isDirty = false;

        buildingOp = NavMeshBuilder.UpdateNavMeshDataAsync(navMeshSurface.navMeshData, navMeshSurface.GetBuildSettings(), sources, bounds);
    }

    /// <summary>
    /// Keeps the bounds size positive even when the surface size has negative components; for
    /// example, (-10, 2, 5) becomes (10, 2, 5).
    /// </summary>
    static Vector3 Abs(Vector3 v)
    {
        return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z));
    }
}
