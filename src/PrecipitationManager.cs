/*
 * Draws snow as 108 pooled flake objects. Each keeps an offset inside a 60-unit repeating box and
 * is placed on the copy of that box around the camera. Start clones the template and lays out four
 * layers of 27 offsets on a 3×3×3 grid, 20 units apart. While snowing, Update moves each layer at
 * its own speed and wraps it. SetIsSnowing switches the effect and picks the visible layers, and
 * must be called after Start has filled the arrays.
 */
using UnityEngine;

public class PrecipitationManager : MonoBehaviour
{
    public CameraMovement cameraMovement;
    public GameObject snowflakeTemplate;

    private GameObject[] snowflakes;
    private Vector3[] positions;
    /// <summary>
    /// Period of the repeating box on every axis. PositionNearCamera spans it from 30 units below
    /// to 30 units above the camera on x and z.
    /// </summary>
    private const float totalBoxLength = 60;

    private bool isSnowing = false;
    private bool isStorm = false;

    private void Start() {
        snowflakes = new GameObject[ 108 ];
        positions = new Vector3[108];

        for(int z = 0; z < 4; z++) {
            for (int y = 0; y < 3; y++) {
                for (int x = 0; x < 3; x++) {
                    for (int c = 0; c < 3; c++) {
                        // The index is x + 3y + 9c + 27z, so z picks one of four layers of 27. All
                        // layers start with the same offsets: x and z in -20, 0, 20 and y in 0,
                        // 20, 40.
                        snowflakes[x + 3 * y + 9 * c + 27 * z] = GameObject.Instantiate(snowflakeTemplate);
                        positions[x + 3 * y + 9 * c + 27 * z] = new Vector3((x % 3 - 1) * 20, y * 20, (c % 3 - 1) * 20);
                    }
                }
            }
        }

        // Hidden only after cloning, so the clones take the template's earlier active state.
        snowflakeTemplate.SetActive(false);
    }

    private void Update() {
        if (!isSnowing) {
            return;
        }
        Vector3 cameraPos = cameraMovement.GetCameraPos();

        // Layer 0 moves 1 unit/s on x (3 in a storm), falls 2 units/s, and drifts 0.5 on z (1 in a
        // storm).
        float factor = Time.deltaTime * (isStorm ? 3 : 1);
        float dy = -Time.deltaTime * 2;
        float factor2 = Time.deltaTime * 0.5f * (isStorm ? 2 : 1);
        for(int i = 0; i < 27; i++) {
            // Adding 60 before % keeps each axis in 0..60, because C# % keeps the sign. For
            // example, -0.5 becomes 59.5, and then this frame's step is added.
            positions[i] = new Vector3((positions[i].x + totalBoxLength) % totalBoxLength + factor, (positions[i].y + totalBoxLength) % totalBoxLength + dy, (positions[i].z + totalBoxLength) % totalBoxLength + factor2);
            snowflakes[i].transform.position = PositionNearCamera(positions[i], cameraPos);
        }
        factor = Time.deltaTime * 2.5f * (isStorm ? 2 : 1);
        dy = -Time.deltaTime * 5;
        factor2 = Time.deltaTime * 0.8f * (isStorm ? 2 : 1);
        for (int i = 27; i < 54; i++) {
            positions[i] = new Vector3((positions[i].x + totalBoxLength) % totalBoxLength + factor, (positions[i].y + totalBoxLength) % totalBoxLength + dy, (positions[i].z + totalBoxLength) % totalBoxLength + factor2);
            snowflakes[i].transform.position = PositionNearCamera(positions[i], cameraPos);
        }
        factor = Time.deltaTime * 1.6f * (isStorm ? 2 : 1);
        dy = -Time.deltaTime * 4;
        factor2 = Time.deltaTime * 0.6f * (isStorm ? 2 : 1);
        for (int i = 54; i < 81; i++) {
            positions[i] = new Vector3((positions[i].x + totalBoxLength) % totalBoxLength + factor, (positions[i].y + totalBoxLength) % totalBoxLength + dy, (positions[i].z + totalBoxLength) % totalBoxLength + factor2);
            snowflakes[i].transform.position = PositionNearCamera(positions[i], cameraPos);
        }
        // The fourth layer moves only during a storm.
        if (isStorm) {
            factor = Time.deltaTime * 4;
            dy = -Time.deltaTime * 2;
            factor2 = Time.deltaTime * 1.2f;
            for (int i = 81; i < 108; i++) {
                positions[i] = new Vector3((positions[i].x + totalBoxLength) % totalBoxLength + factor, (positions[i].y + totalBoxLength) % totalBoxLength + dy, (positions[i].z + totalBoxLength) % totalBoxLength + factor2);
                snowflakes[i].transform.position = PositionNearCamera(positions[i], cameraPos);
            }
        }
    }

    private Vector3 PositionNearCamera(Vector3 offset, Vector3 camPos) {
        float initialLineX = camPos.x - 30;
        float modulo0X = initialLineX % totalBoxLength;
        // Shifts the offset into camPos.x-30..+30 while keeping it equal modulo 60, so flakes stay
        // fixed in the world as the camera moves. Example: camera x 100 gives initialLineX 70 and
        // modulo0X 10, so offset 5 gives 55 + 70 = 125, and 125 mod 60 is 5.
        float x = (offset.x + totalBoxLength - modulo0X) % totalBoxLength + initialLineX;
        
        // Height ignores the camera, so flakes stay between world y -30 and 30.
        float y = (offset.y + totalBoxLength) % totalBoxLength - 30;

        float initialLineZ = camPos.z - 30;
        float modulo0Z = initialLineZ % totalBoxLength;
        float z = (offset.z + totalBoxLength - modulo0Z) % totalBoxLength + initialLineZ;

        return new Vector3(x, y, z);
    }

    public void SetIsSnowing(bool isSnowing, bool isStorm) {
        this.isSnowing = isSnowing;
        this.isStorm = isStorm;
        for (int i = 0; i < 108; i++) {
            // A flake is active when snowing and in the first three layers, or when storming,
            // since && binds before ||.
            snowflakes[i].SetActive(isSnowing && i < 81 || isStorm);
        }
    }
}
