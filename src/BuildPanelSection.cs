/*
 * Holds one category's grid of build icons and, every frame, greys out each icon whose id the
 * research manager reports as not unlocked.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class BuildPanelSection : MonoBehaviour
{
    public GridPanel gridPanel;

    public BuildSelectCategoryType categoryType { get; private set; }

    /// <summary>
    /// categoryType stays at its default, Furniture, until this is called; it decides which build
    /// component handles clicks on this section's icons.
    /// </summary>
    public void Init(BuildSelectCategoryType categoryType)
    {
        this.categoryType = categoryType;
    }

    public void AddIcon(string iconString)
    {
        gridPanel.AddFurnitureOrConstructionIconToGrid(iconString);
    }

    private void Update()
    {
        UpdateUI();
    }

    public void UpdateUI()
    {
        switch (categoryType)
        {
            case BuildSelectCategoryType.Furniture:
            case BuildSelectCategoryType.Floor:
            case BuildSelectCategoryType.Wall:
                gridPanel.SetIconsGreyedOut(x =>
                {
                    return !ResearchManager.Instance.IsFurnitureOrConstructionUnlocked(x as string);
                });
                break;
            default:
                {
                    // Only reached for a value outside the three enum members.
                    throw new System.Exception("buildMode not set up correctly");
                }
        }
    }

    public GridMouseCheckResult CheckMouseHitResults(List<RaycastResult> results, bool click)
    {
        return gridPanel.CheckMouseHitResults(results, click);
    }
}
