/*
 * Keeps its child ToggleButtons as a radio group. selectedButton holds the index of the pressed
 * button, or -1 for none, and onButtonPressed fires after each change unless triggerEvent is
 * false. Buttons call back into the group through SetIsPressed(ToggleButton, ...), which maps each
 * button to its list index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.Events;

public class ToggleButtonGroup : MonoBehaviour
{
    private List<ToggleButton> toggleButtons;

    public UnityEvent onButtonPressed;

    public int selectedButton { get; private set; }

    public bool selectionMandatory = true;

    public bool defaultSwitches;

    public bool clickCanSwitchOff;

    public int firstDefault;

    public int secondDefault;

    public ToggleButtonGroup()
    {
        selectedButton = -1;
    }

    void Awake()
    {
        ResetButtons();
    }

    /// <summary>
    /// Detaches the buttons from any earlier scan before collecting the current children, then
    /// presses firstDefault when a selection is mandatory.
    /// </summary>
    public void ResetButtons()
    {
        if (toggleButtons != null)
        {
            toggleButtons.ForEach(x => x.SetToggleButtonGroup(null));
            toggleButtons.Clear();
        }
        // Inactive children are not found, so only the shown buttons get indices, in hierarchy
        // order; the "|| true" filter keeps all that are found.
        toggleButtons = GetComponentsInChildren<ToggleButton>().Where(x => x.gameObject.activeInHierarchy || true).ToList();
        toggleButtons.ForEach(x => x.SetToggleButtonGroup(this));
        if (selectionMandatory)
        {
            SetIsPressed(firstDefault, true);
        }
    }

    public void SetIsPressed(int idx, bool isPressed, bool triggerEvent = true)
    {
        if(toggleButtons == null) 
        {
            return;
        }
        // A release acts only on a button that is currently pressed, and only when
        // clickCanSwitchOff is set. With a mandatory selection it moves to a default instead: with
        // firstDefault 0 and secondDefault 1, releasing 0 presses 1 and releasing 2 presses 0.
        if (!isPressed)
        {
            if (toggleButtons[idx].isPressed)
            {
                if (clickCanSwitchOff)
                {
                    if (selectionMandatory)
                    {
                        if (idx == firstDefault)
                        {
                            SetIsPressed(secondDefault, true, triggerEvent);
                        }
                        else
                        {
                            SetIsPressed(firstDefault, true, triggerEvent);
                        }
                    }
                    else
                    {
                        toggleButtons[idx].SetIsPressed(false);
                        selectedButton = -1;
                        if (triggerEvent)
                        {
                            onButtonPressed.Invoke();
                        }
                    }
                }
            }
            return;
        }
        // Every button is set, so only the one at idx ends up pressed.
        int i = 0;
        foreach (ToggleButton b in toggleButtons)
        {
            b.SetIsPressed(i == idx);
            i++;
        }
        selectedButton = idx;
        if (triggerEvent)
        {
            onButtonPressed.Invoke();
        }
    }

    public void SetIsPressed(ToggleButton toggleButton, bool isPressed, bool triggerEvent = true)
    {
        SetIsPressed(toggleButtons.IndexOf(toggleButton), isPressed, triggerEvent);
    }

    public void SetIsNonePressed(bool triggerEvent = true)
    {
        // Does nothing, and raises no event, when nothing is selected.
        if(selectedButton < 0)
        {
            return;
        }
        foreach (ToggleButton b in toggleButtons)
        {
            b.SetIsPressed(false);
        }
        selectedButton = -1;
        if (triggerEvent)
        {
            onButtonPressed.Invoke();
        }
    }
}
