/*
 * Provides editor-only debugging controls: a hotkey opens a popup whose button toggles a global
 * debug flag, and enabling the flag shows a cheat menu. While debugging is on, clicking furniture
 * places markers at its authored interaction transforms. Room info mode lets a left click select
 * the room under the build raycast and draws that room's grid cells as gizmos. Turning debugging
 * off removes the markers and leaves room info mode.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class handles ingame debugging
/// </summary>
public class IngameDebugger : MonoBehaviour
{
    /// <summary>
    /// Being static, the flag is read through IsDebuggingEnabled without needing this component.
    /// </summary>
    static bool debuggingEnabled = false;

    public static bool roomInfoMode = false;

    public GameObject debugPopup;
    public Text debugStatusText;
    public Text debugSwitchButtonText;
    public Button debugSwitchButton;
    public GameObject cheatMenu;
    public List<GameObject> interactionTransformMarkers;
    public GameObject interactionTransformMarkerTemplate;

    bool debugMenuOpen = false;

    public GameObject roomVisualizationBoxTemplate;
    List<GameObject> roomVisualizationBoxes;
    public RoomInfoPanel roomInfoPanel;

    private void Start()
    {
        // Brings the scene objects in line with the initial field values: the popup is closed, the
        // cheat menu is hidden, and the room info panel is hidden.
        debugPopup.SetActive(debugMenuOpen);
        debugSwitchButton.onClick.AddListener(SwitchDebugging);
        cheatMenu.SetActive(false);
        SetRoomInfoMode(false);
    }

    void Update()
    {
        // Outside the editor, the hotkey and click handling never run.
        if (!Application.isEditor)
        {
            return;
        }

        if (Input.GetButtonDown("debugMenu"))
        {
            debugMenuOpen = !debugMenuOpen;
            debugPopup.SetActive(debugMenuOpen);

            if (debugMenuOpen)
            {
                UpdateMenu();
            }
        }

        if (Input.GetButtonDown("Fire1"))
        {
            if (roomInfoMode)
            {
                // Uses the same build raycast height of 2.3 as OnDrawGizmos, so the clicked room
                // matches the highlighted one.
                Room room = GameObject.FindWithTag("WorldScripts").GetComponent<ConstructionManager>().GetRoomOfPoint(
                    BuildRaycaster.GetBuildPosition(false, 2.3f));
                if (room != null)
                {
                    roomInfoPanel.SetRoom(room);
                }
            }
        }
    }

    /// <summary>
    /// Switches between modes
    /// </summary>
    public void SwitchDebugging()
    {
        debuggingEnabled = !debuggingEnabled;
        UpdateMenu();
        cheatMenu.SetActive(debuggingEnabled);
        if (!debuggingEnabled)
        {
            ClearInteractableMarkers();
            SetRoomInfoMode(false);
        }
    }

    private void UpdateMenu()
    {
        debugStatusText.text = "Debug mode is " + (debuggingEnabled ? "ON" : "OFF");
        debugSwitchButtonText.text = debuggingEnabled ? "Turn debugging off" : "Turn debugging on";
    }
    /// <summary>
    /// Returns whether debug mode is enabled
    /// </summary>
    public static bool IsDebuggingEnabled()
    {
        return debuggingEnabled;
    }

    private void ClearInteractableMarkers()
    {
        foreach (var go in interactionTransformMarkers)
        {
            Destroy(go);
        }
        interactionTransformMarkers.Clear();
    }

    public void UpdateInteractableClicked(Interactable interactable)
    {
        // Markers are cleared first on every call, so they disappear when debugging is off or when
        // the click lands on anything other than furniture with authored transforms.
        ClearInteractableMarkers();

        if (!debuggingEnabled) return;

        Furniture furn = interactable.GetPrimaryHolder<Furniture>();
        if (furn == null) return;
        if (furn.GetDescription().interactionTransforms.Length == 0) return;

        foreach (var it in furn.GetDescription().interactionTransforms)
        {
            // Markers are parented to the furniture transform and raised 0.06 above the authored
            // position. Their rotation applies only the authored yaw on top of the furniture
            // rotation.
            GameObject itGo = Instantiate(interactionTransformMarkerTemplate, furn.GetTransform());
            itGo.transform.position = furn.GetPosition() + furn.GetRotation() * it.GetPosition() + new Vector3(0, 0.06f, 0);
            itGo.transform.rotation = furn.GetRotation() * Quaternion.Euler(0, it.rot, 0);
            interactionTransformMarkers.Add(itGo);
        }
    }

    private void OnDrawGizmos()
    {
        if (roomInfoMode)
        {
            Gizmos.color = new Color(1.0f, 0.5f, 0, 0.4f);
            Room room = GameObject.FindWithTag("WorldScripts").GetComponent<ConstructionManager>().GetRoomOfPoint(
                BuildRaycaster.GetBuildPosition(false, 2.3f));
            if (room != null)
            {
                foreach (var p in room.gridPoints)
                {
                    // Each grid cell is drawn as a flat 1 by 1 cube at the 2.3 height used for the
                    // raycast.
                    Gizmos.DrawCube(p.worldPosCentered() + new Vector3(0, 2.3f, 0), new Vector3(1f, 0.05f, 1f));
                }
            }
        }
    }

    public void SetRoomInfoMode(bool active)
    {
        roomInfoMode = active;
        // Keeps the static flag and the panel's visibility in step.
        roomInfoPanel.gameObject.SetActive(active);
    }
}
