/*
 * Lets a user load one furniture piece and place its interaction points as draggable markers.
 * LoadFurniture replaces the current piece and rebuilds the markers from its description. Update
 * then lets the left button grab a marker and drag it across the y = 0 ground plane, snapping to a
 * grid unless Shift is held, and turn it in fixed steps while it is dragged. The furniture and the
 * markers list are public, so other components can read marker positions back relative to the
 * piece.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FurnitureEditor : MonoBehaviour
{
    /// <summary>
    /// Null until the first LoadFurniture call; later loads replace it.
    /// </summary>
    public Furniture furniture { get; private set; } = null;
    private FurnitureDescription desc;
    public List<GameObject> interactionMarkers = new List<GameObject>();
    public GameObject interactionMarkerTemplate;
    public GameObject draggedMarker;
    /// <summary>
    /// The marker's XZ position minus the mouse ground point at grab time, so the marker keeps its
    /// distance from the cursor instead of jumping under it.
    /// </summary>
    private Vector3 draggingOffset;
    public GameObject rotationTooltip;
    public Text rotationTooltipText;

    public void LoadFurniture(string name)
    {
        if (furniture != null)
        {
            furniture.Destroy();
        }

        furniture = FurnitureFactory.GetFurniture(name);
        desc = FurnitureFactory.GetFurnitureDescription(name);
        // Each loaded piece is placed relative to grid point (0, 0, 10), using its description's X
        // and Z dimensions.
        furniture.SetPosition(FurnitureBuildComponent.GetFurniturePosition(new GridPoint(0, 0, 10).worldPosCentered(), desc.dimensionsX, desc.dimensionsZ, false));
        furniture.SetRotation(Quaternion.identity);

        // Destroys the previous piece's markers and replaces the list, so only the new
        // description's points remain; the null check skips entries already destroyed.
        foreach (var marker in interactionMarkers)
        {
            if (marker != null)
            {
                Destroy(marker);
            }
        }
        interactionMarkers = new List<GameObject>();

        foreach (var interactionTransform in desc.interactionTransforms)
        {
            AddInteractionMarker(interactionTransform);
        }
    }

    public void AddNewInteractionMarker()
    {
        AddInteractionMarker();
    }

    /// <summary>
    /// With no transform, the marker starts at a fixed local offset from the editor object.
    /// Otherwise it goes to the furniture position plus the stored offset, raised 0.06, and takes
    /// the stored yaw.
    /// </summary>
    private void AddInteractionMarker(InteractionTransform interactionTransform = null)
    {
        var marker = Instantiate(interactionMarkerTemplate, gameObject.transform);
        if (interactionTransform == null)
        {
            marker.transform.localPosition = new Vector3(0, 0.06f, -2);
        }
        else
        {
            marker.transform.position = furniture.GetPosition() + interactionTransform.GetPosition() + new Vector3(0, 0.06f, 0);
            marker.transform.rotation = Quaternion.Euler(0, interactionTransform.rot, 0);
        }
        interactionMarkers.Add(marker);
    }

    void Update()
    {
        // True only while the button is held and a marker has been grabbed; on the press frame the
        // grab branch below runs instead of the drag branch.
        bool isDragging = Input.GetButton("Fire1") && draggedMarker != null;

        rotationTooltip.SetActive(isDragging);

        var mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
        var groundPlane = new Plane(Vector3.up, Vector3.zero);
        // Intersects the mouse ray with the y = 0 plane; mousePos is that ground point.
        groundPlane.Raycast(mouseRay, out var dst);

        var mousePos = mouseRay.origin + mouseRay.direction * dst;

        if (Input.GetButtonDown("Fire1"))
        {
            // Every press first drops the previous grab, so clicking empty space or a collider
            // that is not a marker grabs nothing.
            draggedMarker = null;

            if (Physics.Raycast(mouseRay, out var hit, 100))
            {
                if (interactionMarkers.Contains(hit.collider.gameObject))
                {
                    draggedMarker = hit.collider.gameObject;
                    draggingOffset = new Vector3(draggedMarker.transform.position.x, 0, draggedMarker.transform.position.z) - mousePos;
                }
            }
        }
        else if (isDragging)
        {
            float factor = 4;
            if (Input.GetButton("Shift"))
            {
                draggedMarker.transform.position = (mousePos + draggingOffset) + Vector3.up * 0.06f;
            }
            else
            {
                // Scaling by factor before building the GridPoint and dividing back afterwards
                // snaps the marker at a quarter of the spacing GridPoint itself uses.
                draggedMarker.transform.position = new GridPoint((mousePos + draggingOffset) * factor).worldPos() / factor + Vector3.up * 0.06f;
            }

            var rot = draggedMarker.transform.rotation;

            float yaw = rot.eulerAngles.y;

            float dir = 0;
            // If both rotate buttons go down in the same frame, left wins because it is checked
            // second.
            if (Input.GetButtonDown("RotateRight"))
            {
                dir = 1;
            }
            if (Input.GetButtonDown("RotateLeft"))
            {
                dir = -1;
            }

            // A rotate press first rounds yaw to the nearest multiple of the step and then adds
            // one step. With yaw 37 and no control, 37 rounds to 30 and RotateRight gives 45; with
            // control held the step is 5, so 37 becomes 35 and then 40.
            if (Input.GetButton("control"))
            {
                if (dir != 0)
                {
                    yaw = Mathf.Round(yaw / 5) * 5;
                }
                dir *= 5;
            }
            else
            {
                if (dir != 0)
                {
                    yaw = Mathf.Round(yaw / 15) * 15;
                }
                dir *= 15;
            }

            yaw += dir;

            // Shows yaw before it is stored: a left turn from 0 shows -15 here, while eulerAngles
            // read back on later frames give 345.
            rotationTooltipText.text = Mathf.RoundToInt(yaw).ToString() + "°";

            draggedMarker.transform.rotation = Quaternion.Euler(0, yaw, 0);
        }
    }
}
