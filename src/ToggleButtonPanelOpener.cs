/*
 * Ties a ToggleButton to a panel: pressing sets the panel active to match the button, and Update
 * copies the panel's state back when something else opens or closes it.
 */
using UnityEngine;

[RequireComponent(typeof(ToggleButton))]
public class ToggleButtonPanelOpener : MonoBehaviour
{
    public GameObject panelToOpen;

	// Use this for initialization
	void Start()
    {
        // Assignment replaces any pressed action set before.
        GetComponent<ToggleButton>().pressedAction = UpdatePanelOpen;
    }
	
	void Update()
    {
        if(panelToOpen.activeInHierarchy != GetComponent<ToggleButton>().isPressed)
        {
            GetComponent<ToggleButton>().SetIsPressed(panelToOpen.activeInHierarchy);
        }
	}

    void OnDisable()
    {
        // Releasing with the action closes the panel when this component is disabled.
        GetComponent<ToggleButton>().SetIsPressed(false, true);
    }

    private void UpdatePanelOpen()
    {
        panelToOpen.SetActive(GetComponent<ToggleButton>().isPressed);
    }
}
