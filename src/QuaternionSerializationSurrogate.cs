/*
 * Stores a Quaternion as four floats keyed x, y, z and w, and builds a new Quaternion back from
 * those same keys.
 */
using System.Runtime.Serialization;
using UnityEngine;

/// <summary>
/// Lets BinaryFormatter write and read Quaternion values as their four floats.
/// </summary>
public class QuaternionSerializationSurrogate : ISerializationSurrogate
{
    public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
    {
        Quaternion q = (Quaternion)obj;
        info.AddValue("x", q.x);
        info.AddValue("y", q.y);
        info.AddValue("z", q.z);
        info.AddValue("w", q.w);
    }

    public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
    {
        // Ignores obj and returns a fresh Quaternion. The keys must match those written in
        // GetObjectData, or GetSingle throws.
        return new Quaternion(info.GetSingle("x"), info.GetSingle("y"), info.GetSingle("z"), info.GetSingle("w"));
    }
}
