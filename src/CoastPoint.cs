/*
 * Pairs a center position with a normal vector in a plain value type built by a two-field
 * constructor.
 */
using UnityEngine;
using UnityEngine.AI;
using ProceduralToolkit;

public struct CoastPoint
{
    public Vector3 center;
    public Vector3 normal;
    public CoastPoint(Vector3 center, Vector3 normal) {
        this.center = center;
        this.normal = normal;
    }
}
