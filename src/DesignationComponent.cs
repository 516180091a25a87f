/*
 * Lets the player mark or unmark designatable furniture modules for one Designation by dragging a
 * rectangle in colony settings mode. StartDesignating picks the designation and whether left drags
 * add or remove, and shows its designatables. Mouse down records the drag start, and Update
 * resizes a ghost rectangle toward the hover cell. Mouse up sets or clears the designation on each
 * designatable whose parent lies inside the rectangle. StopDesignating runs every frame outside
 * colony settings; it hides them and disarms the tool.
 */
using System.Collections.Generic;
using UnityEngine;

public class DesignationComponent : MonoBehaviour
{
    /// <summary>
    /// Add and Remove serve both as the armed tool and as the kind of drag in progress.
    /// </summary>
    private enum DesignationMode
    {
        None, Add, Remove
    }

    public GameObject designationIndicator;
    public GameObject ghostDesignation;
    public Material ghostMaterial;
    public Material redGhostMaterial;

    private GridPoint initialPosition;
    private int designationXLength;
    private int designationZLength;

    /// <summary>
    /// Armed tool, set by StartDesignating; while it is None, clicks are ignored.
    /// </summary>
    private DesignationMode designationModePermanent;
    /// <summary>
    /// Drag in progress. It can be Remove while the armed tool is Add, when the right button
    /// started the drag.
    /// </summary>
    private DesignationMode designationModeCurrent;

    private Designation designation;
    // workaround because designations are not correctly restored after building
    private Designation lastDesignationVisible;

    private void Start()
    {
        designationModePermanent = DesignationMode.None;
    }

    /// <summary>
    /// Runs every frame. A modal cancels the drag, and leaving colony settings disarms everything.
    /// While armed, the indicator follows the hover cell; an active drag resizes the ghost and
    /// plays the step sound whenever the integer size changes.
    /// </summary>
    private void Update()
    {
        if (ModalManager.IsModal())
        {
            designationModeCurrent = DesignationMode.None;
        }

        if (GameState.Instance.gameMode != GameMode.ColonySettings)
        {
            StopDesignating();
        }

        // show indicators
        designationIndicator.SetActive(designationModePermanent != DesignationMode.None);
        ghostDesignation.SetActive(designationModeCurrent != DesignationMode.None);

        if (designationModePermanent == DesignationMode.None)
        {
            return;
        }

        GridPoint hoverPos = BuildRaycaster.GetBuildPosition(false, 0);
        designationIndicator.transform.position = hoverPos.worldPos();

        bool playStepSound = false;
        // update ghost
        if (designationModeCurrent != DesignationMode.None)
        {
            float xDelta = hoverPos.x - initialPosition.x;
            float zDelta = hoverPos.z - initialPosition.z;
            // Offsets under 0.05 in magnitude become 0.05, so the ghost never has zero scale on an
            // axis.
            if (Mathf.Abs(xDelta) < 0.05)
            {
                xDelta = 0.05f;
            }
            if (Mathf.Abs(zDelta) < 0.05)
            {
                zDelta = 0.05f;
            }

            ghostDesignation.transform.position = initialPosition.worldPos();
            ghostDesignation.transform.localScale = new Vector3(xDelta, 1f, zDelta);

            int newXLength = (int)Mathf.Abs(xDelta);
            int newZLength = (int)Mathf.Abs(zDelta);
            if (newXLength != designationXLength || newZLength != designationZLength)
            {
                playStepSound = true;
            }
            designationXLength = newXLength;
            designationZLength = newZLength;
            if(playStepSound)
            {
                UIAudioSource.PlayAudioClip(UISound.ConstructionStep);
            }
        }
    }

    public bool CanSwitchToHuman()
    {
        return true;
    }

    /// <summary>
    /// A left drag applies the armed mode.
    /// </summary>
    public void HandleMouseDown()
    {
        if (designationModePermanent == DesignationMode.None)
        {
            return;
        }
        StartDesignation(designationModePermanent);
    }

    /// <summary>
    /// A right drag always removes, as long as some mode is armed.
    /// </summary>
    public void HandleRightMouseDown()
    {
        if (designationModePermanent == DesignationMode.None)
        {
            return;
        }
        StartDesignation(DesignationMode.Remove);
    }

    private void StartDesignation(DesignationMode designationMode)
    {
        designationModeCurrent = designationMode;
        initialPosition = BuildRaycaster.GetBuildPosition(false, 0);
        UpdateColor();
        UIAudioSource.PlayAudioClip(UISound.ConstructionStart);
    }

    /// <summary>
    /// The drag's mode takes precedence over the armed mode, so a right drag shows red even while
    /// adding is armed. Indicator segments are tinted, and ghost segments switch between the normal
    /// and the red material.
    /// </summary>
    private void UpdateColor()
    {
        Color deleteColor = new Color(1f, 0.35f, 0.35f);
        DesignationMode mode = designationModeCurrent == DesignationMode.None ? designationModePermanent : designationModeCurrent;
        Color color = mode == DesignationMode.Remove ? deleteColor : Color.white;

        // set indicator color
        foreach (Transform segment in designationIndicator.transform)
        {
            if (segment.gameObject.GetComponent<MeshRenderer>() != null)
            {
                Material[] materials = segment.gameObject.GetComponent<MeshRenderer>().materials;
                materials[0].SetColor("_Color", color);
                segment.gameObject.GetComponent<MeshRenderer>().materials = materials;
            }
        }
        foreach (Transform segment in ghostDesignation.transform)
        {
            if (mode == DesignationMode.Add)
            {
                segment.gameObject.GetComponent<MeshRenderer>().material = ghostMaterial;
            }
            else
            {
                segment.gameObject.GetComponent<MeshRenderer>().material = redGhostMaterial;
            }
        }
    }

    /// <summary>
    /// Applies the drag to every designatable whose parent position lies inside the rectangle from
    /// the drag start to the indicator. Both axes are inclusive and work in either direction: start
    /// x = 4 with the end at x = 1 includes x = 1 through 4. An Add drag designates and a Remove
    /// drag clears.
    /// </summary>
    public void HandleMouseUp()
    {
        if (designationModeCurrent == DesignationMode.None)
        {
            return;
        }

        HashSet<DesignatableModule> designatables = FurnitureFactory.GetDesignatables(designation);

        Vector3 start = initialPosition.worldPos();
        Vector3 end = designationIndicator.transform.position;
        foreach (var designatable in designatables)
        {
            var worldPos = designatable.parent.GetPosition();
            bool xBounds = (worldPos.x >= start.x && worldPos.x <= end.x) || (worldPos.x <= start.x && worldPos.x >= end.x);
            bool zBounds = (worldPos.z >= start.z && worldPos.z <= end.z) || (worldPos.z <= start.z && worldPos.z >= end.z);
            if (xBounds && zBounds)
            {
                designatable.SetIsDesignated(designationModeCurrent == DesignationMode.Add);
                designatable.SetDesignatableVisible(designationModePermanent != DesignationMode.None);
            }
        }

        designationModeCurrent = DesignationMode.None;

        UIAudioSource.PlayAudioClip(UISound.ConstructionDone);
        UpdateColor();
    }

    public void HandleRightMouseUp()
    {
        HandleMouseUp();
    }

    /// <summary>
    /// Hides the previous designation's designatables before showing the new ones. It then records
    /// the designation, so the next call or StopDesignating can hide them again.
    /// </summary>
    public void StartDesignating(Designation designation, bool addDesignation)
    {
        if (lastDesignationVisible != Designation.None)
        {
            foreach (var designatable in FurnitureFactory.GetDesignatables(lastDesignationVisible))
            {
                designatable.SetDesignatableVisible(false);
            }
        }

        designationModePermanent = addDesignation ? DesignationMode.Add : DesignationMode.Remove;
        this.designation = designation;
        UpdateColor();
        foreach (var designatable in FurnitureFactory.GetDesignatables(designation))
        {
            designatable.SetDesignatableVisible(true);
        }

        lastDesignationVisible = designation;
    }

    /// <summary>
    /// Hides the current designation's designatables and resets both modes and
    /// lastDesignationVisible. Update calls it every frame outside colony settings.
    /// </summary>
    public void StopDesignating()
    {
        foreach (var designatable in FurnitureFactory.GetDesignatables(designation))
        {
            designatable.SetDesignatableVisible(false);
        }
        designationModeCurrent = DesignationMode.None;
        designationModePermanent = DesignationMode.None;
        lastDesignationVisible = Designation.None;
    }
}
