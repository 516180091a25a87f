using UnityEngine;

/// <summary>
/// A position and rotation passed by reference, e.g. to place new furniture somewhere else than
/// its saved spot.
/// </summary>
public class TransformClass
{
    public Vector3 position;
    public Quaternion rotation;

    public TransformClass(Vector3 position, Quaternion rotation)
    {
        this.position = position;
        this.rotation = rotation;
    }
}
