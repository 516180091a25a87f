/*
 * Shows one resource's display name and current count from GameState. Nothing refreshes it by
 * itself, so the owner calls CustomUpdate after Init.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResourceDescriptionPanelDetailed : MonoBehaviour
{
	public Text titleText;
	public Text countText;

	private Resource resource;

	public void Init(Resource resource)
	{
		this.resource = resource;
		CustomUpdate();
	}

	public void CustomUpdate()
	{
		titleText.text = GameState.GetDisplayNameOfResource(resource);
		countText.text = GameState.Instance.GetResource(resource).ToString();
	}
}
