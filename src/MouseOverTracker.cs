/*
 * Tracks whether the pointer is over this UI object and calls the optional enter and exit
 * callbacks after updating IsMouseOver, so the callbacks see the new value.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class MouseOverTracker : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public bool IsMouseOver { get; private set; }

    public Action PointerEnterCallback;
    public Action PointerExitCallback;

    public void OnPointerEnter(PointerEventData eventData)
    {
        IsMouseOver = true;
        if(PointerEnterCallback != null)
        {
            PointerEnterCallback();
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        IsMouseOver = false;
        if (PointerExitCallback != null)
        {
            PointerExitCallback();
        }
    }
}
