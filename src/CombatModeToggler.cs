/*
 * Switches every living colonist between Combat and Civilian control when the toggle is pressed.
 * Each frame it also syncs the toggle to the colonists' actual modes: it releases when all are
 * Civilian and presses when all are Combat. A mix of modes leaves the toggle as it is.
 */
using UnityEngine;
using System.Linq;

[RequireComponent(typeof(ToggleButton))]
public class CombatModeToggler : MonoBehaviour
{
    public HumanManager humanManager;

    private ToggleButton toggleButton;

    void Start()
    {
        toggleButton = GetComponent<ToggleButton>();
        toggleButton.pressedAction = UpdateCombatMode;
    }

    private void UpdateCombatMode()
    {
        foreach (HumanAI human in humanManager.colonyFaction.GetLivingHumans())
        {
            human.SetControlMode(toggleButton.isPressed ? ControlMode.Combat : ControlMode.Civilian);
        }
    }

    private void Update()
    {
        if (toggleButton.isPressed)
        {
            // A pressed toggle is released only once every living colonist is back to Civilian.
            if (humanManager.colonyFaction.GetLivingHumans().ToList().All(x => x.controlMode == ControlMode.Civilian))
            {
                toggleButton.SetIsPressed(false, false);
            }
        }
        else if (humanManager.colonyFaction.GetLivingHumans().ToList().All(x => x.controlMode == ControlMode.Combat))
        {
            toggleButton.SetIsPressed(true, false);
        }

    }
}
