/*
 * Keeps a UI element over a world position every frame, scaling it by how many screen pixels one
 * world unit upward spans.
 */
using UnityEngine;

public class MyGizmo : MonoBehaviour
{
    private Vector3 worldPos;

    void Update()
    {
        UpdatePosition();
    }

    public void SetWorldPos(Vector3 worldPos)
    {
        this.worldPos = worldPos;
        UpdatePosition();
    }

    private void UpdatePosition()
    {
        Vector3 screenPosition = Camera.main.WorldToScreenPoint(worldPos);
        Vector3 upScreenPosition = Camera.main.WorldToScreenPoint(worldPos + Vector3.up);
        transform.position = screenPosition;
        // A 250-pixel span gives scale 1.0; 600 pixels would give 2.4, which is capped at 2.
        transform.localScale = Vector3.one * Mathf.Min(2, (screenPosition - upScreenPosition).magnitude * 0.004f);
    }
}
