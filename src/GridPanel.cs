/*
 * Builds a grid of clickable icons by cloning a hidden template, keeping each clone paired with an
 * id object in a list that every other method reads. Clicks on a clone's button raise
 * gridButtonPressedEvent with that pair. Callers doing their own UI raycasts can instead pass the
 * results to CheckMouseHitResults, which finds the icon under the pointer and calls the
 * HandleMouse hook that subclasses override. The remaining methods walk the same list to recolour,
 * show, grey out, select or retitle icons using predicates over the id object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class GridPanel : MonoBehaviour
{
    /// <summary>
    /// Inactive template that is cloned for every icon; it must carry a GridIcon component and is
    /// never counted as an icon itself.
    /// </summary>
    public GridIcon templateIcon;

    /// <summary>
    /// Pairs of id object and icon, kept in insertion order; ClearGrid empties it.
    /// </summary>
    List<IconObject> iconObjects = new List<IconObject>();

    public GridButtonPressedEvent gridButtonPressedEvent = new GridButtonPressedEvent();

    protected virtual void Start()
    {
        // Hidden so that only the clones appear in the grid.
        templateIcon.gameObject.SetActive(false);
    }

    public int IconCount()
    {
        return iconObjects.Count;
    }

    public void AddFurnitureOrConstructionIconToGrid(string iconName)
    {
        // The furniture lookup comes first; a null result falls through to the construction
        // description for the same name.
        FurnitureDescription furnitureDescription = FurnitureFactory.GetFurnitureDescription(iconName);
        Sprite sprite;
        if (furnitureDescription != null)
        {
            sprite = furnitureDescription.GetSprite();
            AddIconToGrid(iconName, sprite);
        }
        else
        {
            sprite = ConstructionDescription.GetDescription(iconName).GetSprite();
            AddIconToGrid(iconName, sprite);
        }
    }

    public void AddIconToGrid(object iconIdObject, Sprite iconSprite)
    {
        GameObject icon = Instantiate(templateIcon.gameObject);
        icon.SetActive(true);
        // Passing worldPositionStays false lets the clone take the grid's layout instead of
        // keeping the template's world position.
        icon.transform.SetParent(transform, false);
        GridIcon gridIcon = icon.GetComponent<GridIcon>();
        gridIcon.iconImage.sprite = iconSprite;
        IconObject iconObject = new IconObject(iconIdObject, gridIcon);
        if (gridIcon.button != null)
        {
            // The lambda captures this icon's pair, so each button reports its own id.
            gridIcon.button.onClick.AddListener(() => gridButtonPressedEvent.Invoke(iconObject));
        }
        iconObjects.Add(iconObject);
    }

    public void ClearGrid()
    {
        foreach (IconObject iconObject in iconObjects)
        {
            // Destroy is deferred to the end of the frame, but the list is cleared at once, so
            // IconCount drops to zero immediately.
            Destroy(iconObject.icon.gameObject);
        }
        iconObjects.Clear();
    }

    public bool CheckMouseHitResultsBool(List<RaycastResult> results, bool click)
    {
        return CheckMouseHitResults(results, click).iconHit;
    }

    public GridMouseCheckResult CheckMouseHitResults(List<RaycastResult> results, bool click)
    {
        bool iconHit = false;
        if (results.Count == 0)
        {
            HandleMouse(click, false, null);
            return new GridMouseCheckResult(click, iconHit, null);
        }

        // Results are scanned in the given order, and the first one whose game object is an icon's
        // root object wins; hits on an icon's child objects do not count.
        foreach (RaycastResult r in results)
        {
            foreach (IconObject iconObject in iconObjects)
            {
                if (iconObject.icon.gameObject == r.gameObject)
                {
                    iconHit = true;
                    HandleMouse(click, iconHit, iconObject.idObject);
                    return new GridMouseCheckResult(click, iconHit, iconObject);
                }
            }
        }
        // HandleMouse is called on every path, with iconHit false and a null id when nothing
        // matched.
        HandleMouse(click, false, null);
        return new GridMouseCheckResult(click, iconHit, null);
    }

    /// <summary>
    /// Empty hook for subclasses; it receives the hit icon's id, or null.
    /// </summary>
    protected virtual void HandleMouse(bool click, bool iconHit, object iconIdObject)
    {
    }

    public GridIcon GetIcon(object iconIdObject)
    {
        // Compares with Equals on the passed id, so ids that are not the same instances need value
        // equality to match.
        IconObject iconObject = iconObjects.FirstOrDefault(x => iconIdObject.Equals(x.idObject));
        if (iconObject == null)
        {
            return null;
        }

        return iconObject.icon;
    }

    /// <summary>
    /// Tints for SetIconsEnabled(bool): parents stay translucent at alpha 0.4, and the child drops
    /// from white to 40 percent grey when disabled.
    /// </summary>
    private static Color childEnabledColor = Color.white;
    private static Color childDisabledColor = new Color(0.4f, 0.4f, 0.4f);
    private static Color parentEnabledColor = new Color(0.5f, 0.5f, 0.5f, 0.4f);
    private static Color parentDisabledColor = new Color(0.1f, 0.1f, 0.1f, 0.4f);

    public void SetIconsEnabled(bool iconsEnabled)
    {
        foreach (IconObject iconObject in iconObjects)
        {
            // Assumes each icon's first child, and that child's first child, both carry an Image.
            if (iconsEnabled)
            {
                iconObject.icon.transform.GetChild(0).gameObject.GetComponent<Image>().color = parentEnabledColor;
                iconObject.icon.transform.GetChild(0).GetChild(0).gameObject.GetComponent<Image>().color = childEnabledColor;
            }
            else
            {
                iconObject.icon.transform.GetChild(0).gameObject.GetComponent<Image>().color = parentDisabledColor;
                iconObject.icon.transform.GetChild(0).GetChild(0).gameObject.GetComponent<Image>().color = childDisabledColor;
            }
        }
    }

    public void SetIconBackgrounds(Func<IconObject, Color> GetColor)
    {
        iconObjects.ForEach(x => x.icon.backgroundImage.color = GetColor.Invoke(x));
    }

    public void SetIconsEnabled(Func<object, bool> condition)
    {
        // Unlike the bool overload, this shows or hides whole icons rather than tinting them.
        iconObjects.ForEach(x => x.icon.gameObject.SetActive(condition.Invoke(x.idObject)));
    }

    public void SetIconsGreyedOut(Func<object, bool> condition)
    {
        // Icons without a GreyablePanel are skipped, and the predicate is called only for the
        // rest.
        iconObjects.Where(x => x.icon.GetComponent<GreyablePanel>() != null).ToList().ForEach(x => x.icon.GetComponent<GreyablePanel>().SetGreyedOut(condition.Invoke(x.idObject)));
    }

    public void SetIconsSelected(Func<object, bool> condition)
    {
        iconObjects.Where(x => x.icon.GetComponent<SelectablePanel>() != null).ToList().ForEach(x => x.icon.GetComponent<SelectablePanel>().SetSelected(condition.Invoke(x.idObject)));
    }

    public void SetTooltipTexts(Func<object, Pair<string,string>> func)
    {
        // Only icons that have a tooltip are touched; the function returns the title as first and
        // the description as second.
        foreach (IconObject iconObject in iconObjects.Where(x => x.icon.tooltip != null))
        {
            Pair<string, string> pair = func.Invoke(iconObject.idObject);
            iconObject.icon.tooltip.Init(pair.first, pair.second);
        }
    }
}
