/*
 * One entry in a production list that describes an equipment item or a resource and offers an add
 * button. Init fills in the title, icon, cost and tooltip. Equipment whose required tech is not
 * unlocked is greyed out, shows the first missing tech instead of its description, and cannot be
 * added. While enabled, the panel re-runs Init with its last arguments on every tech unlock. The
 * add button passes the description to the callback given to Init.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ProductionDetailPanel : MonoBehaviour
{
	private ProductionDescription productionDesc;
	private Action<ProductionDescription> buttonPressedAction;
	private bool isResearchUnlocked;

	public Image icon;
	public Text titleText;
	public Text costText;
	public Button addButton;
	public TooltipHoverable tooltip;
	public GreyablePanel greyablePanel;

	private void OnEnable()
	{
		// Subscribed only while enabled. Refresh reuses the last Init arguments, so Init must have
		// run before an unlock fires.
		ResearchManager.Instance.onTechUnlocked.AddListener(Refresh);
	}

	private void OnDisable()
	{
		ResearchManager.Instance.onTechUnlocked.RemoveListener(Refresh);
	}

	private void Refresh()
	{
		Init(productionDesc, buttonPressedAction);
	}

	public void Init(ProductionDescription productionDesc, Action<ProductionDescription> buttonPressedAction)
	{
		this.productionDesc = productionDesc;
		this.buttonPressedAction = buttonPressedAction;
		// Removing before adding keeps repeated Init calls, including Refresh, from stacking click
		// listeners.
		addButton.onClick.RemoveListener(ButtonPressed);
		addButton.onClick.AddListener(ButtonPressed);

		isResearchUnlocked = true;

		string title, description;
		if (productionDesc.isEquipment) {
			EquipmentDescription equipmentDesc = Equipment.GetDescriptions()[productionDesc.output];

			title = equipmentDesc.GetDisplayName();
			description = equipmentDesc.GetLongDescriptionText();

			icon.sprite = equipmentDesc.GetSprite();
			icon.enabled = true;

			if (ResearchManager.Instance.IsUnlocked(equipmentDesc.GetRequiredTech())) {
				costText.text = productionDesc.GetSingleItemCostText("\n");
				greyablePanel.SetGreyedOut(false);
			}
			else {
				costText.text = "";
				// The lock check uses IsUnlocked on the whole requirement, while the named tech is
				// the first one not yet researched.
				var missingTechs = equipmentDesc.GetRequiredTech().Where(x => !ResearchManager.Instance.IsResearched(x));
				description = Localization.GetText("requiredTech") + ": " + Localization.GetText("tech_" + missingTechs.First());
				greyablePanel.SetGreyedOut(true);
				isResearchUnlocked = false;
			}
		}
		else {
			Resource resource = GameState.GetResourceByString(productionDesc.output);

			title = GameState.GetDisplayNameOfResource(resource);
			description = GameState.GetDescriptionOfResource(resource);

			// Resources show no icon.
			icon.enabled = false;
			costText.text = productionDesc.GetSingleItemCostText("\n");
			greyablePanel.SetGreyedOut(false);
		}

		titleText.text = title;
		tooltip.Init(title, description);

		// Adding is allowed only when the item is unlocked and none of it is in production yet.
		addButton.interactable = isResearchUnlocked && productionDesc.GetProductionNumber() == 0;
	}

	public void UpdateUI(bool canAddProduction)
	{
		// Same rule plus the caller's canAddProduction, using the unlock state from the last Init.
		addButton.interactable = isResearchUnlocked && canAddProduction && productionDesc.GetProductionNumber() == 0;
	}

	private void ButtonPressed()
	{
		buttonPressedAction.Invoke(productionDesc);
	}
}
