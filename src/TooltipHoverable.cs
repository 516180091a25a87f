/*
 * Holds the title and description that a Tooltip shows for this object. In Start, non-empty
 * localization codes replace the serialized texts, and Init can overwrite both at any time.
 */
using UnityEngine;

public class TooltipHoverable : MonoBehaviour
{
    public string titleCode;
    public string descriptionCode;

    [SerializeField]
    private string title;
    [SerializeField]
    private string description;

    void Start()
    {
        if(titleCode != null && titleCode != "")
        {
            title = Localization.GetText(titleCode);
        }
        if (descriptionCode != null && descriptionCode != "")
        {
            description = Localization.GetText(descriptionCode);
        }
    }

    public void Init(string title, string description)
    {
        this.title = title;
        this.description = description;
    }

    public string GetTitle()
    {
        return title;
    }

    public string GetDescription()
    {
        return description;
    }
}
