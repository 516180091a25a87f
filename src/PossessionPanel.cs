/*
 * Shows a colonist's possession standards as icons and lets the player set their payment level.
 * UpdateHuman moves the onShouldUpdateUI listener from the previous colonist to the new one and
 * rebuilds the view. The payment picker steps through HumanAI.paymentLevelCoins by index and
 * writes the chosen index back as the payment level. It then colours the text against the salary
 * level the colonist currently expects.
 */
using UnityEngine;
using UnityEngine.UI;

public class PossessionPanel : MonoBehaviour
{
	public GridPanel gridPanel;
	public CanvasHandler canvasHandler;
	public NumberPanel paymentPanel;
	public Text paymentPanelText;

	HumanAI human;

	public Color greenTextColor;
	public Color redTextColor;
	
	private void Start()
	{
		// The picker value is an index into paymentLevelCoins, and that index is what
		// SetPaymentLevel receives.
		paymentPanel.Init(PaymentChanged, true, HumanAI.paymentLevelCoins);
	}

	public void PaymentChanged()
	{
		human.SetPaymentLevel(paymentPanel.number);

		UpdateNumberPanelColor();
	}

	private void UpdateNumberPanelColor()
	{
		int satisfactionLevel = human.expectations.salaryExpectation.GetCurrentlyExpectedSalaryLevel(human);

		// Red below the expected salary level, white when equal, green above.
		if (paymentPanel.number < satisfactionLevel)
			paymentPanelText.color = redTextColor;
		else if (paymentPanel.number == satisfactionLevel)
			paymentPanelText.color = Color.white;
		else
			paymentPanelText.color = greenTextColor;
	}

	public void UpdateHuman(HumanAI human)
	{
		if (this.human != null) {
			this.human.onShouldUpdateUI.RemoveListener(UpdateUIUsingHuman);
		}
		this.human = human;
		UpdateUI();
		if (this.human != null) {
			this.human.onShouldUpdateUI.AddListener(UpdateUIUsingHuman);
		}
	}

	public void UpdateUIUsingHuman(HumanAI human)
	{
		UpdateUI();
	}

	void UpdateUI()
	{
		gridPanel.ClearGrid();

		foreach (FurniturePossession furniturePossession in human.possessionSet.GetPossessionStandards()) {
			gridPanel.AddIconToGrid(furniturePossession, furniturePossession.GetIcon());
		}

		gridPanel.SetTooltipTexts(x => new Pair<string, string>(((FurniturePossession)x).GetPossessionStandardText(false, human.gender), ""));
		// Fulfilled standards get a muted brown background and unfulfilled ones a red one.
		gridPanel.SetIconBackgrounds(iconObject => human.possessionSet.IsStandardFulfilled((FurniturePossession)iconObject.idObject, false) ? new Color(0.5f, 0.47f, 0.4f) : new Color(0.713f, 0.227f, 0.249f));

		// SetNumber does not fire the callback by default, so PaymentChanged is not re-entered
		// here and the colour is updated directly.
		paymentPanel.SetNumber(human.paymentLevel);
		UpdateNumberPanelColor();
	}
}
