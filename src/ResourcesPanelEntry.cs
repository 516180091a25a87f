/*
 * Hovering a row points the shared description panel at this row's resource and lines the panel up
 * with the row horizontally. Leaving the row tells the panel to stop describing that resource.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ResourcesPanelEntry : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	public Resource resource;
	public Image icon;
	public Text countText;
	public ResourceDescriptionPanel resourceDescriptionPanel;

	public void OnPointerEnter(PointerEventData eventData)
	{
		resourceDescriptionPanel.SetResource(resource);

		Vector3 pos = resourceDescriptionPanel.transform.position;
		// Only x is copied, so the panel keeps its own height.
		pos.x = transform.position.x;
		resourceDescriptionPanel.transform.position = pos;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		resourceDescriptionPanel.SetNoLongerDescribingResource(resource);
	}
}
