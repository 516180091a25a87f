/*
 * Each frame, raycasts this canvas's GraphicRaycaster at the mouse position and hands the tooltip
 * the hoverable found, or null to hide it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;


public class TooltipManager : MonoBehaviour
{
    public Tooltip tooltipPanel;

    void Update()
    {
        GraphicRaycaster graphicRaycaster = GetComponent<GraphicRaycaster>();

        var pointerData = new PointerEventData(null)
        {
            position = Input.mousePosition,
        };

        var results = new List<RaycastResult>();
        graphicRaycaster.Raycast(pointerData, results);

        TooltipHoverable hoverable = null;

        // The loop keeps the last matching result, not the first.
        foreach (RaycastResult result in results)
        {
            if (result.gameObject.GetComponent<TooltipHoverable>() != null)
            {
                hoverable = result.gameObject.GetComponent<TooltipHoverable>();
            }
        }
        tooltipPanel.ShowTooltipImpl(hoverable);
    }
}
