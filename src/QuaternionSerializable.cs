using System;
using UnityEngine;

/// <summary>
/// A Quaternion in a form BinaryFormatter can write.
/// </summary>
[Serializable]
public struct QuaternionSerializable
{
    public float x;
    public float y;
    public float z;
    public float w;

    public QuaternionSerializable(Quaternion q)
    {
        x = q.x;
        y = q.y;
        z = q.z;
        w = q.w;
    }

    public Quaternion toQuaternion()
    {
        return new Quaternion(x, y, z, w);
    }
}
