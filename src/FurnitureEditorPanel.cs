/*
 * Connects the furniture editor's UI. On start it fills the dropdown with every furniture
 * description name in alphabetical order. It then loads the chosen piece on button press, adds
 * blank markers, and shows or hides the JSON panel with a toggle.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class FurnitureEditorPanel : MonoBehaviour
{
    public Dropdown furnitureSelectionDropdown;
    public Button loadFurnitureButton;
    public ToggleButton showJsonButton;
    public FurnitureEditor furnitureEditor;
    public JsonPanel jsonPanel;
    public Button addInteractionMarkerButton;

    private void Awake()
    {
        // Hidden at first, so the panel's OnEnable, which regenerates the JSON, runs each time the
        // toggle shows it.
        jsonPanel.gameObject.SetActive(false);
    }

    void Start()
    {
        furnitureSelectionDropdown.ClearOptions();
        furnitureSelectionDropdown.AddOptions(FurnitureFactory.GetFurnitureDescriptions().Select(x => x.name).OrderBy(x => x).ToList());

        showJsonButton.pressedAction = ToggleJson;

        loadFurnitureButton.onClick.AddListener(LoadFurniture);

        addInteractionMarkerButton.onClick.AddListener(furnitureEditor.AddNewInteractionMarker);
    }

    void ToggleJson()
    {
        jsonPanel.gameObject.SetActive(showJsonButton.isPressed);
    }

    void LoadFurniture()
    {
        var index = furnitureSelectionDropdown.value;

        // Passes the option text rather than its index, so the sorted order never has to match the
        // description list.
        var name = furnitureSelectionDropdown.options[index].text;

        furnitureEditor.LoadFurniture(name);
    }
}
