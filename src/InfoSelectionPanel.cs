/*
 * Switches the colonist info view between four groups, such as happiness, status, profession and
 * equipment. Only one group is active at a time, and the matching toggle button stays pressed.
 * Start binds each button to its mode and opens on happiness.
 */
using UnityEngine;

public class InfoSelectionPanel : MonoBehaviour
{
    public enum InfoMode
    {
        Happiness,
        Status,
        Profession,
        Equipment
    }

    public ToggleButton happinessButton;
    public ToggleButton statusButton;
    public ToggleButton professionButton;
    public ToggleButton equipmentButton;

    public GameObject hapinessGroup;
    public GameObject professionGroup;
    public GameObject statusGroup;
    public GameObject equipmentGroup;

    void Start()
    {
        happinessButton.pressedAction = () => ChangeInfoMode(InfoMode.Happiness);
        statusButton.pressedAction = () => ChangeInfoMode(InfoMode.Status);
        professionButton.pressedAction = () => ChangeInfoMode(InfoMode.Profession);
        equipmentButton.pressedAction = () => ChangeInfoMode(InfoMode.Equipment);

        ChangeInfoMode(InfoMode.Happiness);
    }

    /// <summary>
    /// Exactly one group is left active. The switch also presses the button when the mode is
    /// changed from code, so the buttons match the view.
    /// </summary>
    public void ChangeInfoMode(InfoMode infoMode)
    {
        hapinessGroup.SetActive(infoMode == InfoMode.Happiness);
        professionGroup.SetActive(infoMode == InfoMode.Profession);
        statusGroup.SetActive(infoMode == InfoMode.Status);
        equipmentGroup.SetActive(infoMode == InfoMode.Equipment);

        switch (infoMode)
        {
            case InfoMode.Happiness:
                happinessButton.TrySetIsPressed(true);
                break;
            case InfoMode.Status:
                statusButton.TrySetIsPressed(true);
                break;
            case InfoMode.Profession:
                professionButton.TrySetIsPressed(true);
                break;
            case InfoMode.Equipment:
                equipmentButton.TrySetIsPressed(true);
                break;
        }
    }
}
