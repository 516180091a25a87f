/*
 * One queue row bound to a single production description. The mode dropdown, number panel and
 * remove button write changes into the description, and Update reads name, cost and count back
 * every frame. Init runs right after instantiation, before Start, so both call SetupUI; the
 * isUISetup flag keeps listeners from being added twice.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Linq;

public class ProductionPanelEntry : MonoBehaviour
{
	public Dropdown productionModeDropdown;
	public Text nameText;
	public NumberPanel numberPanel;
	public Text costText;
	public Button removeLineButton;

	public ProductionDescription productionDesc
	{
		get;
		private set;
	}

	/// <summary>
	/// Overwritten in Init; UpdateUI compares against it so the number panel is only pushed a new
	/// value when the description's count changes.
	/// </summary>
	private int cachedProductionNumber = -1;
	private bool isUISetup = false;

	private void Start()
	{
		SetupUI();
	}

	private void SetupUI()
	{
		if (isUISetup)
		{
			return;
		}
		productionModeDropdown.ClearOptions();
		// Dropdown indexes are cast straight to and from ProductionMode, so this option order must
		// match the enum's underlying values.
		List<string> options = new List<ProductionMode>() { ProductionMode.Produce, ProductionMode.ProduceInfinite, ProductionMode.KeepInStock }.Select(x => x.ToString()).ToList();
		options = options.Select(x => Localization.GetText("productionMode_" + x)).ToList();
		productionModeDropdown.AddOptions(options);
		productionModeDropdown.onValueChanged.AddListener(OnProductionModeChanged);
		removeLineButton.onClick.AddListener(RemoveLine);
		isUISetup = true;
	}

	public void Init(ProductionDescription productionDesc)
	{
		SetupUI();
		this.productionDesc = productionDesc;
		// The value changed listener is already attached, so a changed value here also runs
		// OnProductionModeChanged, which writes the same mode back and sets the number panel's
		// visibility.
		productionModeDropdown.value = (int)productionDesc.GetProductionMode();
		this.cachedProductionNumber = productionDesc.GetProductionNumber();
		numberPanel.Init(NumberChanged, productionDesc.ProductionCountEnabled(), 999, productionDesc.outputCount, this.cachedProductionNumber);
		UpdateUI();
	}

	public void Update()
	{
		UpdateUI();
	}

	private void UpdateUI()
	{
		nameText.text = productionDesc.GetOutputDisplayName();
		costText.text = productionDesc.GetCostText();
		if (cachedProductionNumber != productionDesc.GetProductionNumber())
		{
			cachedProductionNumber = productionDesc.GetProductionNumber();
			numberPanel.SetNumber(cachedProductionNumber);
		}
	}

	private void OnProductionModeChanged(int mode)
	{
		productionDesc.SetProductionMode((ProductionMode)mode);
		// Infinite production has no count, so the number panel is hidden for that mode.
		numberPanel.SetNumberPanelActive(mode != (int)ProductionMode.ProduceInfinite);
	}

	private void NumberChanged()
	{
		productionDesc.SetProductionNumber(numberPanel.number);
	}

	private void RemoveLine()
	{
		// A count of zero makes ProductionPanel destroy this row on its next update; the mode is
		// reset to Produce.
		productionDesc.SetProductionNumber(0);
		productionDesc.SetProductionMode(ProductionMode.Produce);
	}
}
