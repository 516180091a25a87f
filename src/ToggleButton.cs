/*
 * Toggle button that switches on pointer down, shows one of three sprites for default, pressed and
 * unpressable, and runs pressedAction after each press. When it belongs to a ToggleButtonGroup,
 * state changes go through the group so that only one member stays pressed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Image))]
public class ToggleButton : MonoBehaviour, IPointerDownHandler
{
    public Sprite buttonDefault;
    public Sprite buttonDown;
    public Sprite buttonUnpressable;

    public Action pressedAction;

    private ToggleButtonGroup toggleButtonGroup;

    public bool isPressed { get; private set; }
    public bool isPressable { get; private set; }

    public ToggleButton()
    {
        isPressable = true;
    }

    /// <summary>
    /// An unpressable button keeps its state and plays the error sound only when the request would
    /// change that state.
    /// </summary>
    public void TrySetIsPressed(bool isPressed)
    {
        if (!isPressable)
        {
            if(isPressed != this.isPressed)
            {
                UIAudioSource.PlayAudioClip(UISound.Error);
            }
            return;
        }
        if(toggleButtonGroup != null)
        {
            toggleButtonGroup.SetIsPressed(this, isPressed);
        }
        else
        {
            SetIsPressed(isPressed);
        }
    }

    public void SetIsPressed(bool isPressed, bool shouldDoPressedAction = false)
    {
        this.isPressed = isPressed;
        UpdateSprite();
        if (shouldDoPressedAction)
        {
            pressedAction();
        }
    }

    public void SetIsPressable(bool pressable)
    {
        bool requireUpdate = isPressable != pressable;
        isPressable = pressable;
        if (requireUpdate)
        {
            UpdateSprite();
        }
    }

    private void UpdateSprite()
    { 
        // Unpressable takes priority over the pressed state when choosing a sprite.
        GetComponent<Image>().sprite = isPressable ? (isPressed ? buttonDown : buttonDefault) : buttonUnpressable;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        TrySetIsPressed(!isPressed);
        // Runs even when TrySetIsPressed refused the change.
        if(pressedAction != null)
        {
            pressedAction();
        }
    }

    public void SetToggleButtonGroup(ToggleButtonGroup group)
    {
        this.toggleButtonGroup = group;
    }
}
