/*
 * Runs a free-flying camera that can be toggled in place of the game camera. Update reads keys to
 * switch the camera and its overlay, toggle cinematic motion and, while debugging, set an orbit
 * target and an orbit direction. UpdateCamera then turns mouse and movement axes into rotation and
 * position for the frame. In normal mode input drives the camera directly; in cinematic mode it
 * builds up speeds that decay and are eased in. SetEnabled swaps cameras, the UI canvas and cursor
 * visibility, and registers the camera so Escape can turn it off.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class CinematicCamera : MonoBehaviour, EscapableMenu
{
    public float speed = 1.0f;

    /// <summary>
    /// Shared by Update, UpdateCamera and Escape; it changes only through SetEnabled, and Start
    /// sets it directly in god mode.
    /// </summary>
    private bool customCameraEnabled;
    private bool isCinematic;
    private bool uiEnabled;
    public Camera gameCamera;
    public Canvas canvas;
    public Canvas cinematicCanvas;

    public Text camSpeedText;
    public Vector3 speedVec;
    public Vector3 posVec;
    /// <summary>
    /// Where the camera is heading; posVec follows it directly, or through SmoothDamp in cinematic
    /// mode.
    /// </summary>
    private Vector3 targetPosVec;

    private Vector3 panToTargetVelocity;

    /// <summary>
    /// Rolling window of recent unscaled frame times, used to smooth out long frames.
    /// </summary>
    List<float> deltaTimes = new List<float>();

    private Vector3 autoRotationDirectionVector;
    private Vector3 autoRotationTarget = new Vector3(250, 0, 250);
    private float autoRotationAngle;

    private bool isSettingAutoRotationTarget;
    private GameObject autoRotationTargetObject;
    public GameObject autoRotationTargetTemplate;

    private int camSpeedLevel = 4;
    /// <summary>
    /// Orbit direction, kept within -1..1 by the key guards in Update; 0 means free flight.
    /// </summary>
    private int autoRotationDirection;

    private float rotationX;
    private float rotationY;
    private float rotationYSpeed;
    private float rotationXSpeed;

    void Start()
    {
        // Outside god mode, SetEnabled(false) also turns the game camera and main canvas back on;
        // in god mode only this camera and its listener are switched off.
        if (!GodMode.GodModeActive)
        {
            SetEnabled(false);
            posVec = transform.position;
            targetPosVec = posVec;
        }
        else
        {
            customCameraEnabled = false;
            GetComponent<Camera>().enabled = customCameraEnabled;
            GetComponent<AudioListener>().enabled = customCameraEnabled;

        }
        // The marker is created once and only shown while a new orbit target is being picked.
        autoRotationTargetObject = Instantiate(autoRotationTargetTemplate);
        autoRotationTargetObject.SetActive(isSettingAutoRotationTarget);
    }

    private void SetEnabled(bool customCameraEnabled)
    {

        // While a modal is open the toggle is ignored and every camera, canvas and cursor setting
        // stays as it was.
        if (ModalManager.IsModal())
        {
            return;
        }

        this.customCameraEnabled = customCameraEnabled;
        GetComponent<Camera>().enabled = customCameraEnabled;
        GetComponent<AudioListener>().enabled = customCameraEnabled;
        gameCamera.gameObject.SetActive(!customCameraEnabled);

        canvas.gameObject.SetActive(!customCameraEnabled);
        Cursor.visible = !customCameraEnabled;

        SetUIEnabled(customCameraEnabled);

        autoRotationDirection = 0;
        isCinematic = false;

        if (customCameraEnabled)
        {
            // Registering lets the in-game menu close this camera through Escape.
            IngameMainMenuHandler.escapableMenus.Add(this);
        }
    }

    private void SetUIEnabled(bool uiEnabled)
    {
        this.uiEnabled = uiEnabled;
        // The overlay shows only when both the custom camera and its UI flag are on, so hiding the
        // camera hides the overlay too.
        cinematicCanvas.gameObject.SetActive(customCameraEnabled && uiEnabled);
    }

    public bool IsCustomCameraEnabled()
    {
        return customCameraEnabled;
    }

    void Update()
    {

        if (Input.GetButtonDown("switchCamera"))
        {
            SetEnabled(!customCameraEnabled);
        }

        if (!customCameraEnabled)
        {
            return;
        }

        if(Input.GetButtonDown("switchUIHidden"))
        {
            SetUIEnabled(!uiEnabled);
        }

        if (Input.GetButtonDown("cinematicToggle"))
        {
            isCinematic = !isCinematic;
        }

        if (IngameDebugger.IsDebuggingEnabled())
        {
            if (Input.GetButtonDown("setCinematicRotationTarget"))
            {
                isSettingAutoRotationTarget = !isSettingAutoRotationTarget;
                autoRotationTargetObject.SetActive(isSettingAutoRotationTarget);
            }

            if (isSettingAutoRotationTarget)
            {
                autoRotationTarget = BuildRaycaster.GetRayHitPosition(false, 0);
                autoRotationTargetObject.transform.position = autoRotationTarget;
            }

            // Each guard allows one step toward the other side: from 0 Right gives -1, and from -1
            // Left gives 0. Each press restarts the orbit from the current offset to the target.
            if (Input.GetButtonDown("RotateRight") && autoRotationDirection >= 0)
            {
                autoRotationDirection--;
                autoRotationDirectionVector = transform.position - autoRotationTarget;
                autoRotationAngle = 0;
            }
            else if (Input.GetButtonDown("RotateLeft") && autoRotationDirection <= 0)
            {
                autoRotationDirection++;
                autoRotationDirectionVector = transform.position - autoRotationTarget;
                autoRotationAngle = 0;
            }
        }

        // The cast truncates, so a scroll value below 1 in size leaves the level unchanged.
        camSpeedLevel += (int)Input.GetAxis("MouseScrollWheel");
        camSpeedLevel = Mathf.Max(1, Mathf.Min(8, camSpeedLevel));
        camSpeedText.text = Localization.GetText("camSpeed") + ": " + camSpeedLevel;

        // The camera stays frozen while an orbit target is being placed.
        if(!isSettingAutoRotationTarget)
        {
            UpdateCamera();
        }
    }

    private void UpdateCamera()
    {
        // Before each add at most five entries remain, so the average covers up to six frames.
        if(deltaTimes.Count > 5)
        {
            deltaTimes.RemoveAt(0);
        }
        deltaTimes.Add(Time.unscaledDeltaTime);


        float anomaly = Time.unscaledDeltaTime - deltaTimes.Average();

        float deltaTime = Time.unscaledDeltaTime;

        // A frame more than 2 s longer than the average uses the average instead. For example,
        // five 0.016 s frames and one 3 s frame give an average near 0.513 and an anomaly near
        // 2.49, so deltaTime becomes 0.513.
        if (anomaly > 2)
        {
            deltaTime = deltaTimes.Average();
        }




        if (isCinematic)
        {
            rotationYSpeed += Input.GetAxis("Mouse X") * 20 * deltaTime;
            rotationXSpeed -= Input.GetAxis("Mouse Y") * 20 * deltaTime;
        }
        else
        {

            rotationYSpeed = Input.GetAxis("Mouse X") * 800 * deltaTime;
            rotationXSpeed = -Input.GetAxis("Mouse Y") * 800 * deltaTime;
        }
        // Multiplying by 0.1^dt cuts rotation speed to a tenth per second of frame time, whatever
        // the frame rate.
        rotationYSpeed *= Mathf.Pow(0.1f, deltaTime);
        rotationXSpeed *= Mathf.Pow(0.1f, deltaTime);

        rotationY += rotationYSpeed * deltaTime * 5;
        rotationX += rotationXSpeed * deltaTime * 5;


        transform.eulerAngles = new Vector3(rotationX, rotationY, 0);



        Vector3 inputVec = new Vector3();
        inputVec += Vector3.right * Input.GetAxisRaw("Horizontal");
        inputVec += Vector3.forward * Input.GetAxisRaw("Vertical");

        Vector3 upDownVec = Vector3.up * Input.GetAxisRaw("customCameraUpDown");

        // Normalizing keeps diagonal movement as fast as straight movement. Up/down is added after
        // rotating, so it stays along world up.
        inputVec = inputVec.normalized;
        upDownVec = upDownVec.normalized;

        inputVec = transform.rotation * inputVec + upDownVec;



        // Speed doubles with each level above 4: level 8 gives 16 times, level 1 gives 0.125
        // times.
        inputVec *= speed * deltaTime * Mathf.Pow(2, (camSpeedLevel-4));

        if (isCinematic)
        {
            speedVec *= Mathf.Pow(0.7f, deltaTime * 60);
            // 1 / deltaTime * 0.01 equals 0.01 / deltaTime. At 60 fps this gives 30 * (0.9 + 0.6)
            // = 45.
            speedVec += inputVec * 30 * (0.9f + 1 / deltaTime*0.01f);
        }
        else
        {
            speedVec = inputVec * 1000;
        }



        if(autoRotationDirection == 0)
        {
            targetPosVec += speedVec * deltaTime;
            if (isCinematic)
            {
                posVec = Vector3.SmoothDamp(posVec, targetPosVec, ref panToTargetVelocity, 1.0f, 200f, deltaTime);
            }
            else
            {
                posVec = targetPosVec;
            }
        }
        else
        {
            Vector3 oldAutoRotationDirectionVector = autoRotationDirectionVector;
            // The world z component of speedVec shrinks or grows the orbit radius. Below radius 1
            // it is reset to unit length along the previous direction.
            autoRotationDirectionVector += -autoRotationDirectionVector.normalized * speedVec.z * deltaTime;
            if (autoRotationDirectionVector.sqrMagnitude < 1)
            {
                autoRotationDirectionVector = oldAutoRotationDirectionVector.normalized;
            }
            
            // Degrees per second grow as 1.2^(level-1): 1 at level 1, about 3.58 at level 8.
            autoRotationAngle += deltaTime * autoRotationDirection * Mathf.Pow(1.2f, (camSpeedLevel -1));

            transform.position = autoRotationTarget + Quaternion.Euler(0, autoRotationAngle, 0) * autoRotationDirectionVector;
            rotationY = Quaternion.LookRotation(autoRotationTarget - transform.position, Vector3.up).eulerAngles.y;


            transform.rotation = Quaternion.Euler(rotationX, rotationY, 0);

            // Keeps free-flight targets in step so leaving the orbit does not jump the camera
            // back.
            targetPosVec = transform.position;
            posVec = targetPosVec;
        }
        transform.position = posVec;
    }

    public bool Escape()
    {
        // Reports whether anything was closed, so the caller knows the escape was used.
        bool customCameraWasEnabled = customCameraEnabled;
        SetEnabled(false);
        return customCameraWasEnabled;
    }
}
