using System;
using UnityEngine;

/// <summary>
/// A position and rotation without a scene object, e.g. a spot to stand at for an interaction.
/// </summary>
public struct TransformStruct
{
    public Vector3 position;
    public Quaternion rotation;

    public TransformStruct(Vector3 position, Quaternion rotation)
    {
        this.position = position;
        this.rotation = rotation;
    }

    /// <summary>
    /// Yaw in degrees around the up axis; 0 faces +z, 90 faces +x.
    /// </summary>
    public TransformStruct(Vector3 position, float yaw) : this(position, Quaternion.Euler(0f, yaw, 0f))
    {
    }

    public TransformStruct(Transform transform) : this(transform.position, transform.rotation)
    {
    }

    public void SetPosition(Vector3 p)
    {
        position = p;
    }

    /// <summary>
    /// Places local, given relative to parent, in parent's space (scale is not applied).
    /// </summary>
    public static TransformStruct operator *(TransformStruct parent, TransformStruct local)
    {
        return new TransformStruct(parent.position + parent.rotation * local.position, parent.rotation * local.rotation);
    }

    [Serializable]
    public class Serializable
    {
        public Vector3Serializable position;
        public QuaternionSerializable rotation;

        public Serializable(TransformStruct tf)
        {
            position = new Vector3Serializable(tf.position);
            rotation = new QuaternionSerializable(tf.rotation);
        }

        public TransformStruct GetTF()
        {
            return new TransformStruct(position.toVector3(), rotation.toQuaternion());
        }
    }
}
