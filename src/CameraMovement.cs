using System;
using UnityEngine;

/// <summary>
/// Strategy camera on the main camera: it looks down at a focus point on the ground, which moves
/// with the camera keys (WASD or arrows) or, with edge scrolling on, the mouse at a screen edge,
/// turns around it while the rotate key (middle mouse) is held and the mouse moves, and zooms with
/// the scroll wheel. Runs on unscaled time, so it also moves while the game is paused.
/// </summary>
public class CameraMovement : MonoBehaviour
{
    public float moveSpeed = 20f;
    public float rotateSpeed = 300f;
    public float minDistance = 6f;
    public float maxDistance = 60f;
    public float edgeScrollBorder = 10f;
    public TutorialManager tutorialManager;

    /// <summary>
    /// 0 is closest, 1 farthest.
    /// </summary>
    public float zoom = 0.4f;

    private Vector3 focus;
    private float yaw = 45f;
    private bool positioned;

    private bool panning;
    private Vector3 panTarget;
    private Vector3 panVelocity;

    private void Start()
    {
        // A new game opens on the landing spot; a loaded game or a test has placed the camera
        // already.
        if (!positioned)
        {
            GameObject worldScripts = GameObject.FindWithTag("WorldScripts");
            WorldCreator worldCreator = worldScripts == null ? null : worldScripts.GetComponent<WorldCreator>();
            SetCameraPos(worldCreator != null ? worldCreator.spawnPoint : new Vector3(transform.position.x, 0f, transform.position.z), -1f);
        }
    }

    private void Update()
    {
        float deltaTime = Time.unscaledDeltaTime;

        Vector3 input = Vector3.zero;
        if (CustomInput.GetButton(Keybinding.CameraMoveForward)) input += Vector3.forward;
        if (CustomInput.GetButton(Keybinding.CameraMoveBack)) input += Vector3.back;
        if (CustomInput.GetButton(Keybinding.CameraMoveLeft)) input += Vector3.left;
        if (CustomInput.GetButton(Keybinding.CameraMoveRight)) input += Vector3.right;
        if (SettingsHandler.GetCurrentSettings().edgeScrolling == 1)
        {
            Vector3 mouse = Input.mousePosition;
            if (mouse.x <= edgeScrollBorder) input += Vector3.left;
            if (mouse.x >= Screen.width - edgeScrollBorder) input += Vector3.right;
            if (mouse.y <= edgeScrollBorder) input += Vector3.back;
            if (mouse.y >= Screen.height - edgeScrollBorder) input += Vector3.forward;
        }
        if (input.sqrMagnitude > 0f)
        {
            // Moving by hand stops a pan; farther views move faster over the ground.
            panning = false;
            focus += Quaternion.Euler(0f, yaw, 0f) * input.normalized * moveSpeed * (0.5f + zoom) * deltaTime;
        }

        if (CustomInput.GetButton(Keybinding.CameraRotate) && Input.GetAxis("Mouse X") != 0f)
        {
            yaw += Input.GetAxis("Mouse X") * rotateSpeed * deltaTime;
            tutorialManager.RotatedCam();
        }

        zoom = Mathf.Clamp01(zoom - Input.GetAxis("MouseScrollWheel") * 0.2f);

        if (panning)
        {
            focus = Vector3.SmoothDamp(focus, panTarget, ref panVelocity, 0.3f, 1000f, deltaTime);
            panning = (focus - panTarget).sqrMagnitude > 0.01f;
        }

        ApplyTransform();
    }

    private void ApplyTransform()
    {
        // Close views look flatter across the ground, far ones steeper down.
        Quaternion rotation = Quaternion.Euler(35f + 25f * zoom, yaw, 0f);
        transform.rotation = rotation;
        transform.position = focus - rotation * Vector3.forward * (minDistance + (maxDistance - minDistance) * zoom);
    }

    /// <summary>
    /// The focus point on the ground.
    /// </summary>
    public Vector3 GetCameraPos()
    {
        return focus;
    }

    /// <summary>
    /// Jumps to pos; a negative zoom keeps the current one.
    /// </summary>
    public void SetCameraPos(Vector3 pos, float zoom)
    {
        focus = pos;
        if (zoom >= 0f)
        {
            this.zoom = Mathf.Clamp01(zoom);
        }
        panning = false;
        positioned = true;
        ApplyTransform();
    }

    /// <summary>
    /// Glides the focus to pos over the next frames.
    /// </summary>
    public void PanToPosition(Vector3 pos)
    {
        panTarget = pos;
        panning = true;
        positioned = true;
    }

    public void InitWithSerializable(CameraMovement.Serializable serial)
    {
        yaw = serial.yaw;
        SetCameraPos(serial.focus.toVector3(), serial.zoom);
    }

    [Serializable]
    public class Serializable
    {
        public Vector3Serializable focus;
        public float yaw;
        public float zoom;

        public Serializable(CameraMovement cameraMovement)
        {
            focus = new Vector3Serializable(cameraMovement.focus);
            yaw = cameraMovement.yaw;
            zoom = cameraMovement.zoom;
        }
    }
}
