/*
 * Spins the object about its local z axis by rotationSpeed times 0.1 degrees every frame. At speed
 * 1 and 60 frames per second, that is 6 degrees per second.
 */
using UnityEngine;
using ProceduralToolkit.Buildings;


using LitJson;
using ProceduralToolkit;
using ProceduralToolkit.Skeleton;


public class Spinner : MonoBehaviour
{
    public float rotationSpeed = 1;

    void Update()
    {
        gameObject.transform.rotation = 
            gameObject.transform.rotation * Quaternion.Euler(0, 0, rotationSpeed * 0.1f);
    }
}
