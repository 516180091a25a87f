/*
 * These serializable transforms are kept as plain float arrays. InteractionTransform stores a
 * position and a rotation about Y, and GeneralTransform stores a position and full Euler angles.
 * Each is turned back into Unity vectors and quaternions when asked.
 */
using UnityEngine;

[System.Serializable]
public class InteractionTransform
{
    public float[] pos = new float[3]; //position
    public float rot; //rotation (in y axis)

    public Vector3 GetPosition()
    {
        return new Vector3( pos[0], pos[1], pos[2] );
    }

    public Quaternion GetRotation()
    {
        return Quaternion.Euler( 0, rot, 0 );
    }

    /// <summary>
    /// The parameterless form gives the origin with zero rotation.
    /// </summary>
    public InteractionTransform() : this( 0, 0, 0, 0 ) { }
    public InteractionTransform( Vector3 pos, float rot ) : this( pos.x, pos.y, pos.z, rot ) { }
    public InteractionTransform( float x, float y, float z, float rot )
    {
        pos[0] = x;
        pos[1] = y;
        pos[2] = z;
        this.rot = rot;
    }
}

[System.Serializable]
public class GeneralTransform
{
    public float[] pos = new float[3]; //position
    public float[] rot = new float[3]; //rotation (euler angles)

    public Vector3 GetPosition()
    {
        return new Vector3( pos[0], pos[1], pos[2] );
    }

    public Quaternion GetRotation()
    {
        return Quaternion.Euler( rot[0], rot[1], rot[2] );
    }
}
