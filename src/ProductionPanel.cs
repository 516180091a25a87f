/*
 * Shows a production module's queue in two lists: one row for each description whose production
 * number is above zero, and one selection panel for each description that requests new production
 * when picked. SetProductionModule rebuilds both lists for a new module. Update then refreshes the
 * selection panels' enabled state and adds or removes queue rows as production numbers change.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ProductionPanel : MonoBehaviour
{
	public Transform entryParent;
	public ProductionPanelEntry entryTemplate;

	public GameObject selectionPanel;
	public Transform productionSelectionParent;
	public ProductionDetailPanel productionSelectionTemplate;

	private List<ProductionPanelEntry> productionPanelEntries = new List<ProductionPanelEntry>();
	private List<ProductionDetailPanel> productionSelectionPanels = new List<ProductionDetailPanel>();

	private ProductionModule module;

	private void Start()
	{
		// The templates stay hidden; only the clones made from them are shown.
		entryTemplate.gameObject.SetActive(false);
		productionSelectionTemplate.gameObject.SetActive(false);
		selectionPanel.SetActive(false);
	}

	public void SetProductionModule(ProductionModule module)
	{
		this.module = module;

		// Rows and selection panels belong to the previous module, so they are destroyed and the
		// lists cleared before rebuilding from the new module's descriptions.
		foreach (ProductionPanelEntry entry in productionPanelEntries)
		{
			Destroy(entry.gameObject);
		}
		productionPanelEntries.Clear();
		UpdateProductionPanelEntries();

		foreach (ProductionDetailPanel panel in productionSelectionPanels)
		{
			Destroy(panel.gameObject);
		}
		productionSelectionPanels.Clear();
		// Each selection panel calls ProductionSelected with its own description when picked.
		foreach (ProductionDescription desc in module.productionDescriptions)
		{
			GameObject cur = Instantiate(productionSelectionTemplate.gameObject, productionSelectionParent);
			cur.GetComponent<ProductionDetailPanel>().Init(desc, ProductionSelected);
			cur.SetActive(true);
			productionSelectionPanels.Add(cur.GetComponent<ProductionDetailPanel>());
		}
	}

	private void Update()
	{
		foreach (ProductionDetailPanel panel in productionSelectionPanels)
		{
			// Every frame each selection panel learns whether the module can take another
			// production.
			panel.UpdateUI(module.CanAddProduction());
		}
		UpdateProductionPanelEntries();
	}

	private void UpdateProductionPanelEntries()
	{
		if (module == null)
		{
			return;
		}
		// A row exists exactly when the description's production number is above zero. For
		// example, a count that goes from 0 to 3 creates a row, and dropping back to 0 destroys it
		// and removes it from the list.
		foreach (ProductionDescription productionDesc in module.productionDescriptions)
		{
			bool shouldExist = productionDesc.GetProductionNumber() > 0;
			bool doesExist = productionPanelEntries.Any(x => x.productionDesc == productionDesc);
			
			if (shouldExist && !doesExist)
			{
				GameObject cur = Instantiate(entryTemplate.gameObject, entryParent);
				cur.GetComponent<ProductionPanelEntry>().Init(productionDesc);
				cur.SetActive(true);
				productionPanelEntries.Add(cur.GetComponent<ProductionPanelEntry>());
			}
			else if (!shouldExist && doesExist)
			{
				// First cannot throw here, because the Any check above just found a match.
				ProductionPanelEntry entry = productionPanelEntries.First(x => x.productionDesc == productionDesc);
				Destroy(entry.gameObject);
				productionPanelEntries.Remove(entry);
			}
		}
	}

	private void ProductionSelected(ProductionDescription desc)
	{
		// The module decides whether the request is accepted; any new row appears on the next
		// Update.
		module.TryAddProduction(desc);
	}
}
