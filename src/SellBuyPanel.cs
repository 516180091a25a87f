/*
 * Fills the trading list with one ProductPanel per item, taken from the offers' itemsSelling when
 * buying or itemsBuying when selling, and ordered by default price. Each row's total change calls
 * UpdateTotal, which rewrites the summary line and raises this panel's own onTotalChanged.
 * GetTotal and GetProductCounts read the chosen quantities back from the rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SellBuyPanel : MonoBehaviour
{
	public ProductPanel template;
	public GameObject productList;
	public Text summaryText;
	public UnityEngine.Events.UnityEvent onTotalChanged;
	private List<ProductPanel> productPanels = new List<ProductPanel>();
	private bool buy;

	public void Init(TraderOffers offers, bool buy)
	{
		this.buy = buy;
		this.template.gameObject.SetActive(false);
		// Rows from a previous Init are destroyed, so calling Init again replaces the list instead
		// of appending to it.
		foreach (ProductPanel p in this.productPanels)
		{
			UnityEngine.Object.Destroy(p.gameObject);
		}
		this.productPanels.Clear();
		// All rows are created first and then filled in price order below, so this count must
		// match the number of items iterated there.
		int itemCount = buy ? offers.itemsSelling.Count<KeyValuePair<CloudItem, int>>() : offers.itemsBuying.Count<CloudItem>();
		for (int i = 0; i < itemCount; i++)
		{
			GameObject o = UnityEngine.Object.Instantiate<GameObject>(this.template.gameObject, this.productList.transform);
			o.SetActive(true);
			ProductPanel productPanel = o.GetComponent<ProductPanel>();
			productPanel.onTotalChanged.AddListener(new UnityEngine.Events.UnityAction(this.UpdateTotal));
			this.productPanels.Add(productPanel);
		}

		if (buy)
		{
			int productNumber = 0;
			// When buying, the offer's listed quantity becomes the row's stock. When selling, no
			// amount is passed, so ProductPanel uses the player's own count.
			foreach (CloudItem item in offers.itemsSelling.Keys.OrderBy(x => GameState.GetDefaultPriceOfItem(x)))
			{
				this.productPanels[productNumber].Init(item, true, offers.itemsSelling[item]);
				productNumber++;
			}
		}
		else
		{
			int productNumber = 0;
			foreach (CloudItem item in offers.itemsBuying.OrderBy(x => GameState.GetDefaultPriceOfItem(x)))
			{
				this.productPanels[productNumber].Init(item, false);
				productNumber++;
			}
		}
		// Refreshes the summary for the new rows before any quantity has changed.
		this.UpdateTotal();
	}

	public void UpdateTotal()
	{
		Pair<string,string>[] subs = new Pair<string, string>[] { new Pair<string, string>("coins", this.GetTotal().ToString()) };
		if (this.buy)
		{
			this.summaryText.text = Helper.SubstituteText(Localization.GetText("buyItemsOfValue"), subs);
		}
		else
		{
			this.summaryText.text = Helper.SubstituteText(Localization.GetText("sellItemsOfValue"), subs);
		}
		onTotalChanged.Invoke();
	}

	public int GetTotal()
	{
		return productPanels.Sum<ProductPanel>(x => x.GetTotal());
	}

	public List<Pair<CloudItem, int>> GetProductCounts()
	{
		List<Pair<CloudItem, int>> productCounts = new List<Pair<CloudItem, int>>();
		foreach (ProductPanel p in productPanels)
		{
			int amount = p.GetAmount();
			// Rows left at zero are left out, so the result lists only items actually traded.
			if (amount > 0)
			{
				productCounts.Add(new Pair<CloudItem, int>(p.item, amount));
			}
		}
		return productCounts;
	}
}
