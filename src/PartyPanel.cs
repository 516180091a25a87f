/*
 * Rebuilds the party requirements tooltip every frame and enables the start button only when a
 * party can begin. A running goblin raid or party blocks the start with a single message.
 * Otherwise coins are checked against PartyEvent.partyCostCoins, and beer and food against six per
 * living colonist. Each requirement line gets a white tick or a reddish cross. The button hands
 * the module given to SetPartyModule to the incident manager.
 */
using System.Linq;
using System.Text;

using UnityEngine;
using UnityEngine.UI;

public class PartyPanel : MonoBehaviour
{
	public Button		startPartyButton;
	public TooltipHoverable partyTooltip;

	public IncidentManager	incidentManager;
	public HumanManager		humanManager;

	/// <summary>
	/// Passed to StartParty; it is null until SetPartyModule is called.
	/// </summary>
	private PartyModule partyModule;

	private void Start()
	{
		startPartyButton.onClick.AddListener(StartParty);

		UpdateUI();
	}

	public void SetPartyModule(PartyModule partyModule)
	{
		this.partyModule = partyModule;
	}

	private void Update()
	{
		UpdateUI();
	}

	private void UpdateUI()
	{
		var partyTooltipString	= new StringBuilder();
		bool partyStartPossible = false;

		// another raid?
		if (incidentManager.currentEvents.Any(x => x.GetEventType() == GameEventType.GoblinRaid)) {
			partyTooltipString.Append(Localization.GetText("cantStartPartyDuringReady"));
		}
		else if (incidentManager.currentEvents.Any(x => x.GetEventType() == GameEventType.Party)) {
			partyTooltipString.Append(Localization.GetText("cantStartPartyBecauseAlreadyPartying"));
		}
		else {
			// Example: 5 living colonists need 30 beer and 30 food.
			int neededBeer	= humanManager.colonyFaction.GetLivingHumanCount() * 6;
			int neededFood	= humanManager.colonyFaction.GetLivingHumanCount() * 6;
			bool hasCoins	= GameState.Instance.GetResource(Resource.Coins) >= PartyEvent.partyCostCoins;
			bool hasBeer	= GameState.Instance.GetResource(Resource.Beer) >= neededBeer;
			bool hasFood	= GameState.Instance.GetResource(Resource.FoodEdible) >= neededFood;

			if (hasCoins) {
				partyTooltipString.Append("<color=white>✓ ");
			}
			else {
				partyTooltipString.Append("<color=#FFACAC>✗ ");
			}
			partyTooltipString.Append(Helper.SubstituteText(Localization.GetText("coinsToStartParty"), new Pair<string, string>("coins", PartyEvent.partyCostCoins.ToString())));
			partyTooltipString.Append("</color>\n");

			if (hasBeer) {
				partyTooltipString.Append("<color=white>✓ ");
			}
			else {
				partyTooltipString.Append("<color=#FFACAC>✗ ");
			}
			partyTooltipString.Append(Helper.SubstituteText(Localization.GetText("atLeastBeerInStock"), new Pair<string, string>("beer", neededBeer.ToString())));
			partyTooltipString.Append("</color>\n");

			if (hasFood) {
				partyTooltipString.Append("<color=white>✓ ");
			}
			else {
				partyTooltipString.Append("<color=#FFACAC>✗ ");
			}
			partyTooltipString.Append(Helper.SubstituteText(Localization.GetText("atLeastFoodInStock"), new Pair<string, string>("food", neededFood.ToString())));
			partyTooltipString.Append("</color>");

			// Left false in the blocked branches, so the button is disabled during a raid or
			// party.
			partyStartPossible = hasCoins && hasBeer && hasFood;
		}
		
		partyTooltip.Init(Localization.GetText("partyRequirements"), partyTooltipString.ToString());
		startPartyButton.interactable = partyStartPossible;
	}

	private void StartParty()
	{
		incidentManager.StartParty(partyModule);
	}
}
