/*
 * Builds JSON text from the editor's current state. Each marker becomes an InteractionTransform
 * relative to the furniture, and each BoxCollider on the furniture object becomes a box
 * description. The text is regenerated whenever the panel is enabled and when the update button is
 * pressed.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class JsonPanel : MonoBehaviour
{
    public InputField inputField;
    public Button updateJsonButton;
    public FurnitureEditor furnitureEditor;

    private void Start()
    {
        updateJsonButton.onClick.AddListener(UpdateJson);
    }

    private void OnEnable()
    {
        UpdateJson();
    }

    private Vector3 WorldToFurnitureSpacePos(Vector3 worldPos)
    {
        // Reverses the placement in AddInteractionMarker: subtracts the furniture position and
        // drops the height, including the 0.06 lift.
        var result = worldPos - furnitureEditor.furniture.GetPosition();
        result.y = 0;
        return result;
    }

    private void UpdateJson()
    {
        var interacts = JsonConvert.SerializeObject(
                        furnitureEditor.interactionMarkers
                        .Select(x => new InteractionTransform(WorldToFurnitureSpacePos(x.transform.position), x.transform.rotation.eulerAngles.y))
                        .ToList());

        List<FurnitureDescription.ColliderDescription.BoxDescription> boxes = null;
        if (furnitureEditor.furniture != null)
        {
            boxes = furnitureEditor.furniture.GetGameObject().GetComponents<BoxCollider>()
                .Select(x => new FurnitureDescription.ColliderDescription.BoxDescription(x))
                .ToList();
        }

        // With no furniture loaded, the boxes value is written as an empty string.
        var cols = boxes != null ? JsonConvert.SerializeObject(boxes) : "";

        var result = "{\n" +
            "\n" +
            "    \"interactionTransforms\": " + interacts + ",\n" +
            "\n" +
            "\"boxes\": " + cols + ",\n" +
            "\n" +
            "}";

        inputField.text = result;
    }
}
