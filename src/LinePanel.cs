/*
 * Stretches and rotates a UI element into a line between two points given in its parent's local
 * space.
 */
using UnityEngine;

public class LinePanel : MonoBehaviour
{
    public void SetLine(Vector3 start, Vector3 end)
    {
        // From (0,0) to (3,4): the midpoint is (1.5,2), the width 5, and the angle about 53
        // degrees.
        Vector3 offset = (start + end) / 2f;
        float scale = Vector3.Distance(start, end);
        float angle = Mathf.Rad2Deg * Mathf.Atan2((end.y - start.y), (end.x - start.x));

        transform.localPosition = offset;
        transform.rotation = Quaternion.Euler(0, 0, angle);
        GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, scale);
    }
}
