/*
 * A notification entry that shows one message about an optional subject, keeps its text current
 * and removes itself once it expires or stops applying. Init stores the message and subject and
 * builds the text. Update counts down a 90-second lifetime and removes the item when the subject
 * becomes invalid or a colonist subject dies. For messages in the obsolete-check set it also runs
 * a per-message test, first after 3 unscaled seconds and then every 0.8. Those messages are not
 * removed by the lifetime. The position button pans the camera to the subject and may select that
 * colonist.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

public class NotificationItem : MonoBehaviour
{
	public Text			notificationText;

	public Button		positionButton;
	public Button		exitButton;

	public CharacterPanel characterPanel;
	public IncidentManager	incidentManager;

	/// <summary>
	/// Messages listed here never expire by time. Each one needs a matching case in Update's
	/// switch, or the default case throws.
	/// </summary>
	public static readonly HashSet<NotificationMessage> messagesWithObsoleteCheck = new HashSet<NotificationMessage> {
		NotificationMessage.NeedToBuildBonfire,
		NotificationMessage.UnfulfilledExpectations,
		NotificationMessage.NeedBookstand,
		NotificationMessage.NeedToSelectResearch,
		NotificationMessage.NeedCrystals,
		NotificationMessage.NeedToAnalyzeCrystals,
		NotificationMessage.ColonistBadMood,
		NotificationMessage.ColonistTerribleMood,
		NotificationMessage.Party
	};
	/// <summary>
	/// Messages whose text is rebuilt every frame, so the party countdown keeps ticking on screen.
	/// </summary>
	public static readonly HashSet<NotificationMessage> messagesWithContinuousUpdate = new HashSet<NotificationMessage> {
		NotificationMessage.Party
	};

	public NotificationMessage	message			{ get; private set; }
	public ITransformObject		subject			{ get; private set; }
	/// <summary>
	/// Seconds left before a message outside the obsolete-check set is destroyed. Start sets it to
	/// 90, and it runs on scaled game time.
	/// </summary>
	private float timeToVanish;
	/// <summary>
	/// Unscaled seconds until the next obsolete check. The first check waits 3 seconds and later
	/// ones 0.8.
	/// </summary>
	private float timeToNextCheck = 3.0f;

	private void Start()
	{
		timeToVanish = 90.0f;

		positionButton.onClick.AddListener(PositionButtonClicked);
		exitButton.onClick.AddListener(ExitButtonClicked);
	}

	/// <summary>
	/// NotificationPanel calls this on an inactive clone, so the text is built before the item
	/// shows and before Start runs. The position button is hidden without a subject because there
	/// is nothing to pan to.
	/// </summary>
	public void Init(NotificationMessage message, ITransformObject subject)
	{
		this.message	= message;
		this.subject	= subject;

		UpdateText();

		positionButton.gameObject.SetActive(subject != null);
	}

	private void UpdateText()
	{
		string text = "";

		// SeasonChanged and LastDayOfSeason fill in the season name, and Party fills in the
		// remaining time. Every other message looks up "notificationTitle_" plus its enum name,
		// and fills in firstName and gender when the subject is a HumanAI.
		switch (message) {
		case NotificationMessage.SeasonChanged:
			text = Helper.SubstituteText(Localization.GetText("notificationTitle_SeasonChanged"), new Dictionary<string, string> { { "season", Localization.GetText(SeasonManager.GetCurrentSeason().ToString()) } });
			break;
		case NotificationMessage.LastDayOfSeason:
			text = Helper.SubstituteText(Localization.GetText("notificationTitle_LastDayOfSeason"), new Dictionary<string, string> { { "season", Localization.GetText(SeasonManager.GetCurrentSeason().ToString()) } });
			break;
		case NotificationMessage.Party:
			text = Helper.SubstituteText(Localization.GetText("notificationTitle_Party"), new Pair<string, string>("timeLeft", GetPartyTimeLeft()));
			break;
		default:
			text = Localization.GetText("notificationTitle_" + message.ToString());
			if (subject is HumanAI) {
				text = Helper.SubstituteText(text, new Pair<string, string>("firstName", (subject as HumanAI).firstName), (subject as HumanAI).gender);
			}
			break;
		}

		notificationText.text = text;
	}

	private string GetPartyTimeLeft()
	{
		// Returns an empty string when no party event is running, so the title shows without a
		// countdown.
		GameEvent ev = incidentManager.currentEvents.FirstOrDefault(x => x.GetEventType() == GameEventType.Party);
		if (ev == null) {
			return "";
		}

		float seconds = (ev as PartyEvent).timeLeft;
		// Example: 125.7 seconds gives minutes 2 and remainingSeconds floor(5.7) = 5, formatted as
		// "(2:05)".
		int minutes = Mathf.FloorToInt(seconds / 60);
		int remainingSeconds = Mathf.FloorToInt(seconds - minutes * 60);

		return "(" + minutes + ":" + remainingSeconds.ToString("00") + ")";
	}

	private void Update()
	{
		timeToVanish -= Time.deltaTime;
		if (timeToVanish <= 0.0f && !messagesWithObsoleteCheck.Contains(message)) {
			Destroy(gameObject);
			return;
		}

		if (subject != null) {
			// subject object gone?
			if (!subject.IsValid()) {
				Destroy(gameObject);
				return;
			}
			// dead colonist?
			if (subject is HumanAI && message != NotificationMessage.Death && !(subject as HumanAI).alive) {
				Destroy(gameObject);
				return;
			}
		}

		// perform obsolete check every x seconds because obsoleteCheck may be slow
		timeToNextCheck -= Time.unscaledDeltaTime;
		if (timeToNextCheck < 0.0f && messagesWithObsoleteCheck.Contains(message)) {
			// Later checks run every 0.8 unscaled seconds, so they keep running even when the
			// game's time scale is zero.
			timeToNextCheck = 0.8f;

			bool isObsolete = false;

			switch (message) {
			case NotificationMessage.NeedToBuildBonfire:
				// Obsolete once any constructable furniture carries an AttentionModule.
				isObsolete = FurnitureFactory.GetConstructableFurniture().Any(x => x.GetModule<AttentionModule>() != null);
				break;

			case NotificationMessage.UnfulfilledExpectations:
				// Requires the subject to be a HumanAI. Obsolete once that colonist's expectations
				// report readiness for immigrants.
				isObsolete = (subject as HumanAI).expectations.IsReadyForImmigrants(subject as HumanAI);
				break;

			case NotificationMessage.NeedBookstand:
				// Obsolete once some constructable furniture has a ProductionModule whose outputs
				// include "scienceCrystal".
				isObsolete = FurnitureFactory.GetConstructableFurniture().Any(x => x.GetModule<ProductionModule>() != null && x.GetModule<ProductionModule>().GetOutputs().Contains("scienceCrystal"));
				break;

			case NotificationMessage.NeedToSelectResearch:
				isObsolete = ResearchManager.Instance.GetCurrentResearch() != null;
				break;

			case NotificationMessage.NeedCrystals:
				isObsolete = GameState.Instance.GetResource(Resource.Crystal) > 0;
				break;

			case NotificationMessage.NeedToAnalyzeCrystals:
				// The alert is destroyed once any of the starting conditions fails, meaning
				// no research is selected any more, crystals ran out, progress began or some tech
				// is unlocked.
				if (!(ResearchManager.Instance.GetCurrentResearch() != null && GameState.Instance.GetResource(Resource.Crystal) > 0 &&
				    ResearchManager.Instance.GetCurrentResearchProgress() == 0 && ResearchManager.Instance.IsNoneUnlocked())) {
					isObsolete = true;
				}
				break;

			case NotificationMessage.ColonistBadMood:
				// Both mood messages become obsolete when the colonist no longer has the potential
				// for that mood event.
				isObsolete = !(subject as HumanAI).thoughtSet.PotentialForBadMoodEvent(subject as HumanAI);
				break;
			case NotificationMessage.ColonistTerribleMood:
				isObsolete = !(subject as HumanAI).thoughtSet.PotentialForTerribleMoodEvent(subject as HumanAI);
				break;

			case NotificationMessage.Party:
				// Obsolete once no party event remains among the incident manager's current
				// events.
				isObsolete = !incidentManager.currentEvents.Any(x => x.GetEventType() == GameEventType.Party);
				break;

			default:
				throw new System.Exception("messagesWithObsoleteCheck doesn't match messages in switch!");
			}

			if (isObsolete) {
				Destroy(gameObject);
				return;
			}
		}

		// perform continuous update
		if (messagesWithContinuousUpdate.Contains(message)) {
			UpdateText();
		}
	}

	public bool IsShown()
	{
		return gameObject != null;
	}

	private void PositionButtonClicked()
	{
		// Does nothing when there is no subject or it is no longer valid.
		if (subject == null || !subject.IsValid()) {
			return;
		}

		CameraMovement cameraMovement = Camera.main.GetComponent<CameraMovement>();
		if (cameraMovement == null) {
			return;
		}

		cameraMovement.PanToPosition(subject.GetPosition());

		// Only living colony members become the active human. For limb injury messages the Status
		// info panel is opened as well.
		if (subject is HumanAI && (subject as HumanAI).faction.GetFactionType() == FactionType.Colony && (subject as HumanAI).alive) {
			GameObject.FindWithTag("WorldScripts").GetComponent<HumanManager>().SwitchActiveHuman(subject as HumanAI);

			if (message == NotificationMessage.LegHurt || message == NotificationMessage.LegBroken || message == NotificationMessage.ArmHurt || message == NotificationMessage.ArmBroken) {
				characterPanel.ShowInfoPanelIfHumanSelected(InfoSelectionPanel.InfoMode.Status, subject as HumanAI);
			}
		}
	}

	private void ExitButtonClicked()
	{
		Destroy(gameObject);
	}
}
