using UnityEngine;

/// <summary>
/// Keeps a flat marker (e.g. the selection marker above a colonist) turned to the camera.
/// </summary>
public class Billboard : MonoBehaviour
{
    private void LateUpdate()
    {
        transform.rotation = Camera.main.transform.rotation;
    }
}
