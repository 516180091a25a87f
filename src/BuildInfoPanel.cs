/*
 * Fills a build-menu info panel with the title, description, cost lines or missing research, and
 * icon of a selected wall, floor or furniture item. The panel hides itself on Start. The
 * name-based UpdateInfo looks up a construction or furniture description, sets the beauty display,
 * then passes that description's fields to the parameter-based UpdateInfo, which writes the UI.
 * Cost lines walk an enumerator alongside the fixed costTexts slots and compare each cost with
 * stock from GameState.Instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class BuildInfoPanel : MonoBehaviour
{
    public Image iconImage;
    public Text titleText;
    public Text descriptionText;
    public GameObject costPanel;
    /// <summary>
    /// Fixed pool of cost slots: costs beyond its length are not shown, and slots beyond the cost
    /// count are hidden.
    /// </summary>
    public Text[] costTexts;
    public Text requiredTechText;
    public GameObject beautyDisplay;
    public GameObject wealthDisplay;
    public Text beautyText;
    public Text wealthText;

    // Use this for initialization
    void Start()
    {
        // UpdateInfo never activates the panel, so the caller must show it.
        gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void UpdateInfo(string name, BuildSelectCategoryType categoryType, bool isUnlocked)
    {
        BuildDescription contentBuildDescription = null;
        // Only Wall, Floor and Furniture set a description; any other category leaves it null and
        // the calls below throw.
        switch (categoryType)
        {
            case BuildSelectCategoryType.Wall:
            case BuildSelectCategoryType.Floor:
                // construction
                contentBuildDescription = ConstructionDescription.GetDescription(name);
                if (contentBuildDescription == null)
                {
                    throw new Exception("Construction name not in construction.json: " + name);
                }
                beautyDisplay.SetActive(false);
                break;
            case BuildSelectCategoryType.Furniture:
                // furniture
                contentBuildDescription = FurnitureFactory.GetFurnitureDescription(name);
                if (contentBuildDescription == null)
                {
                    throw new Exception("Furniture name not in funiture.json: " + name);
                }
                // Beauty is shown only for furniture that can be part of a room, though its text
                // is always written.
                beautyDisplay.SetActive((contentBuildDescription as FurnitureDescription).CanBePartOfRoom());
                beautyText.text = (contentBuildDescription as FurnitureDescription).beauty.ToString();

                break;
        }
        wealthDisplay.SetActive(false);   // hide it for now

        // isConstruction comes from the description's runtime type, and name doubles as the icon
        // lookup key.
        UpdateInfo(
            contentBuildDescription is ConstructionDescription,
            contentBuildDescription.GetDisplayName(),
            contentBuildDescription.GetDescriptionInGame(),
            contentBuildDescription.GetResourceCosts(),
            name,
            isUnlocked,
            contentBuildDescription.GetRequiredTech()
        );
    }

    // it's sketchy that we passed in so many parameters but oh well. It's just UI after all.
    public void UpdateInfo(bool isConstruction, string title, string description,
        IEnumerable<ResourceCost> resourceCostEnumberable, string iconName, bool isUnlocked, IEnumerable<string> techCodes)
    {
        titleText.text = title;
        descriptionText.text = description;
        costPanel.SetActive(isUnlocked);
        requiredTechText.gameObject.SetActive(!isUnlocked);

        if (isUnlocked)
        {
            var enumerator = resourceCostEnumberable.GetEnumerator();
            // With two costs and four slots, slots 0 and 1 are filled and shown, and slots 2 and 3
            // are hidden.
            for (var i = 0; i < costTexts.Length; ++i)
            {
                if (enumerator.MoveNext())
                {
                    costTexts[i].gameObject.SetActive(true);
                    var cost = enumerator.Current.cost;
                    string costString;
                    if (isConstruction)
                    {
                        // show .0 and .5 only
                        costString = ((float)cost / 10f).ToString("0.#");
                    }
                    else
                    {
                        costString = cost.ToString();
                    }
                    costTexts[i].text = costString
                                        + " " + GameState.GetDisplayNameOfResource(enumerator.Current.resource);
                    // Compares the cost in whole units with the stockpile, so construction costs are
                    // converted from tenths first; a cost above the stock is tinted red.
                    costTexts[i].color = ((isConstruction ? cost / 10f : cost) <= GameState.Instance.GetResource(enumerator.Current.resource))
                                        ? Color.white
                                        : new Color(1, 0.57f, 0.57f);
                }
                else
                {
                    costTexts[i].gameObject.SetActive(false);
                }
            }
        }
        else if (techCodes != null)
        {
            // The query is lazy, so Count, Any and First each re-run IsResearched over the codes.
            var unfinishedTechs = techCodes.Where(x => !ResearchManager.Instance.IsResearched(x));
            // When techCodes is null this is skipped, so the line stays visible from above with
            // whatever text it last held.
            requiredTechText.gameObject.SetActive(unfinishedTechs.Count() > 0);
            if (unfinishedTechs.Any())
            {
                requiredTechText.text = Localization.GetText("requiredTech") + ": " + Localization.GetText("tech_" + unfinishedTechs.First());
            }
        }

        // Furniture is tried first for its big sprite; any other name is looked up as a
        // construction.
        var furnitureDescription = FurnitureFactory.GetFurnitureDescription(iconName);
        if (furnitureDescription != null)
        {
            iconImage.sprite = furnitureDescription.GetBigSprite();
        }
        else
        {
            iconImage.sprite = ConstructionDescription.GetDescription(iconName).GetSprite();
        }

    }
}
