/*
 * Shows one row of the trading list: an item's trade price, its available stock, and a quantity
 * picked through NumberPanel. Whenever the quantity changes, the row's total is updated and
 * onTotalChanged is raised, so SellBuyPanel can recompute its summary.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ProductPanel : MonoBehaviour
{
	public Text title;
	public Text price;
	public Text storageText;
	public Text total;
	public NumberPanel numberPanel;
	public Color emptyStorageColor;
	public TooltipHoverable tooltip;
	public UnityEngine.Events.UnityEvent onTotalChanged;

	private int storage;
	private bool buy;

	public CloudItem item { get; private set; }

	public void Init(CloudItem item, bool buy, int amount = -1)
	{
		this.item = item;
		this.buy = buy;
		this.title.text = item.GetDisplayName();
		this.price.text = GameState.GetTradePriceOfItem(item, buy).ToString();
		// With no amount given, buying rows get a random stock from 2 to 19 (the upper bound of
		// Random.Range is exclusive), and selling rows use the player's held count.
		if (amount < 0)
		{
			if (buy)
			{
				this.storage = UnityEngine.Random.Range(2, 20);
			}
			else
			{
				this.storage = GameState.Instance.GetItem(item);
			}
		}
		else
		{
			this.storage = amount;
		}
		// Rows with zero stock are tinted with emptyStorageColor, and stocked rows are white.
		Color c = (this.storage != 0) ? Color.white : this.emptyStorageColor;
		this.title.color = c;
		this.price.color = c;
		this.storageText.color = c;
		this.total.color = c;
		this.numberPanel.Init(new UnityEngine.Events.UnityAction(this.NumberChanged), true, this.storage, 1, 0);
		this.storageText.text = this.storage.ToString();
		this.total.text = "0";
		this.tooltip.Init(item.GetDisplayName(), item.GetDescription());
	}

	private void NumberChanged()
	{
		this.total.text = this.GetTotal().ToString();
		this.onTotalChanged.Invoke();
	}

	public int GetTotal()
	{
		// The total is recomputed from the current trade price on each call. For example, a price
		// of 12 and a quantity of 3 give 36.
		return GameState.GetTradePriceOfItem(this.item, this.buy) * this.numberPanel.number;
	}

	public int GetAmount()
	{
		return this.numberPanel.number;
	}
}
