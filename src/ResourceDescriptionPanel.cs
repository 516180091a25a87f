using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tooltip of the resource bar: name and description of the hovered resource and, for a group such
/// as food, one row per member with its stock. The scene builds it inactive; hovering shows it.
/// </summary>
public class ResourceDescriptionPanel : MonoBehaviour
{
    public Text titleText;
    public Text descriptionText;
    public ResourceDescriptionPanelDetailed detailTemplate;

    private Resource resource;
    private List<ResourceDescriptionPanelDetailed> details = new List<ResourceDescriptionPanelDetailed>();

    public void SetResource(Resource resource)
    {
        this.resource = resource;
        titleText.text = GameState.GetDisplayNameOfResource(resource);
        descriptionText.text = GameState.GetDescriptionOfResource(resource);

        foreach (ResourceDescriptionPanelDetailed detail in details)
        {
            Destroy(detail.gameObject);
        }
        details.Clear();
        detailTemplate.gameObject.SetActive(false);
        // A plain resource has no members (null).
        foreach (Resource member in (GameState.GetChildResources(resource) ?? new List<Resource>()).Distinct())
        {
            ResourceDescriptionPanelDetailed detail = Instantiate(detailTemplate.gameObject, detailTemplate.transform.parent).GetComponent<ResourceDescriptionPanelDetailed>();
            detail.gameObject.SetActive(true);
            detail.Init(member);
            details.Add(detail);
        }
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Only leaving the entry that is described hides the panel, so moving straight onto the next
    /// entry keeps it open.
    /// </summary>
    public void SetNoLongerDescribingResource(Resource resource)
    {
        if (resource == this.resource)
        {
            gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        details.ForEach(x => x.CustomUpdate());
    }
}
