/*
 * Panel that follows the mouse and shows the title and description of the TooltipHoverable it is
 * given. ShowTooltipImpl fills and sizes it, then Update repositions it every frame while it is
 * active.
 */
using UnityEngine;
using UnityEngine.UI;

public class Tooltip : MonoBehaviour
{
    public Text titleText;

    public Text descriptionText;

    TooltipHoverable hoverable;

    void Start()
    {
        gameObject.SetActive(false);
    }

    void Update()
    {
        UpdatePosition();
    }

    void UpdatePosition()
    {
        Vector3 position = Vector3.zero;
        float pivotX = 0f;
        float pivotY = 0f;
        // If the panel would cross the right edge, the pivot flips right so it opens leftward:
        // mouse x 1800 with a 200-wide panel at scale 1 gives 2000, which exceeds a 1920-wide
        // screen.
        if ((int)(Input.mousePosition.x + GetComponent<RectTransform>().sizeDelta.x * transform.lossyScale.x) > Screen.width)
        {
            pivotX = 1f;
            position.x = -1f;
        }
        else
        {
            pivotX = 0f;
            position.x = 1f;
        }
        if ((int)(Input.mousePosition.y + GetComponent<RectTransform>().sizeDelta.y * transform.lossyScale.y) > Screen.height)
        {
            pivotY = 1f;
            position.y = -1f;
        }
        else
        {
            pivotY = 0f;
            position.y = 1f;
        }
        GetComponent<RectTransform>().pivot = new Vector2(pivotX, pivotY);
        // The one-pixel offset keeps the panel just beside the cursor.
        transform.position = Input.mousePosition + position;
    }

    public void ShowTooltipImpl(TooltipHoverable hoverable)
    {
        // Repeated calls with the same hoverable do nothing, so text changed on it shows only
        // after the hover changes.
        if(this.hoverable == hoverable)
        {
            return;
        }
        this.hoverable = hoverable;

        if (hoverable == null || hoverable.GetTitle() == null || hoverable.GetDescription() == null)
        {
            gameObject.SetActive(false);
            return;
        }
        titleText.text = hoverable.GetTitle();
        // An empty string hides just that text; null hides the whole panel.
        titleText.gameObject.SetActive(hoverable.GetTitle() != "");
        descriptionText.gameObject.SetActive(hoverable.GetDescription() != "");
        descriptionText.text = hoverable.GetDescription();
        gameObject.SetActive(true);

        // The layout is rebuilt now so that sizeDelta reflects the new text before positioning.
        LayoutRebuilder.ForceRebuildLayoutImmediate(descriptionText.GetComponent<RectTransform>());
        LayoutRebuilder.ForceRebuildLayoutImmediate(gameObject.GetComponent<RectTransform>());
        UpdatePosition();
    }
}
