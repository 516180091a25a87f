/*
 * Displays one game notification at a time through a single static instance, picking the image,
 * the modality and the extra button from the message type. ShowMessage forwards to the instance
 * and then plays a matching sound. Modal messages pause time, register with ModalManager and
 * remember the previous time state, which OnDisable uses to resume play. The additional-info
 * button either pans to a tracked object, opens a help page or opens a web page, in that order of
 * precedence. The panel hides itself once a tracked object stops being valid.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;
using UnityEngine.UI;

public class MessagePanel : MonoBehaviour, ModalElement {
	public GameObject backgroundPanel;
	public Text titleText;
	public Text descriptionText;
	public Image image;
	public Button additionalInfoButton;
	public Button dismissButton;
	public Sprite fighting;
	public Sprite migrants;
	public Sprite tutorial;
	public Sprite research;
	public Sprite forum;
	public Sprite bugs;
	public Sprite breakdownAttackFriends;
	public Sprite breakdownRefusingWork;
	public Sprite breakdownDestroyFurniture;
	public Sprite breakdownLazyDay;
	public Sprite traderArrived;
	public Sprite limping;
	public HelpMenu helpMenu;
	public TimeManager timeManager;
	/// <summary>
	/// Set only when a modal message pauses time; OnDisable reads it to decide whether time stays
	/// paused.
	/// </summary>
	private TimeState timeBeforeEnable;
	private bool isModal;
	private float lastMessageTime;
	/// <summary>
	/// The object the message refers to. It takes precedence over the help page and the URL when
	/// the extra button is labelled and clicked.
	/// </summary>
	private ITransformObject trackObject;
	private HelpMenu.Page helpMenuPage;
	private string urlToOpen;
	private static MessagePanel instance;

	public MessagePanel() {
		// The static entry points go through this reference, so they do nothing while no panel has
		// been created.
		instance = this;
	}

	private void Awake() {
		additionalInfoButton.onClick.AddListener(OnAdditionalInfoButton);
		dismissButton.onClick.AddListener(OnDismissButton);
	}

	private void OnDismissButton() {
		backgroundPanel.SetActive(false);
	}

	private void Update() {
		if ( trackObject != null && !trackObject.IsValid() ) {
			backgroundPanel.SetActive(false);
		}
	}

	private void OnAdditionalInfoButton() {
		// A tracked object that is no longer valid falls through to the help page or URL branch
		// below.
		if ( trackObject != null && trackObject.IsValid() ) {
			CameraMovement cameraMovement = Camera.main.GetComponent<CameraMovement>();
			if ( cameraMovement == null ) {
				// Without a CameraMovement on the main camera, the click does nothing: the panel
				// stays open and no human is selected.
				return;
			} 
			else {
				cameraMovement.PanToPosition( trackObject.GetPosition() );
			}
			// Non-modal messages stay visible after panning, while modal ones close the panel.
			if ( isModal ) {
				backgroundPanel.SetActive( false );
			}

			// Only living colony humans become the active human; any other tracked object is just
			// panned to.
			if ( trackObject is HumanAI && ( trackObject as HumanAI ).faction.GetFactionType() == FactionType.Colony ) {
				if ( ( trackObject as HumanAI ).alive ) {
					// Select human.
					GameObject.FindWithTag( "WorldScripts" ).GetComponent<HumanManager>().SwitchActiveHuman( trackObject as HumanAI, false );
				}
			}
		}
		else {
			if ( helpMenuPage != HelpMenu.Page.None ) {
				backgroundPanel.SetActive( false );
				helpMenu.DisplayHelpPage( helpMenuPage );
			}
			else if ( urlToOpen != null ) {
				Application.OpenURL( urlToOpen );
			}
		}
	}

	private void ShowMessageImpl( GameMessageType type, ITransformObject trackObject, HelpMenu.Page helpMenuPage, string title = null, string description = null ) {
		this.trackObject = trackObject;
		this.helpMenuPage = helpMenuPage;
		// Cleared on every call so that a URL from an earlier message never carries over; only the
		// forum and support cases set it again.
		urlToOpen = null;
		// An explicit title or description overrides the localized text looked up with a key built
		// from the type name.
		string localizedTitle = ( title == null ) ? Localization.GetText( "messageTitle_" + type.ToString() ) : title;
		string localizedText = ( description == null ) ? Localization.GetText( "messageText_" + type.ToString() ) : description;
		if ( trackObject != null && trackObject is HumanAI ) {
			// The tracked human's first name is substituted into both the title and the text, with
			// gender also passed to SubstituteText.
			localizedTitle = Helper.SubstituteText( localizedTitle, new Pair<string, string>( "firstName", ( trackObject as HumanAI ).firstName ), ( trackObject as HumanAI ).gender );
			localizedText = Helper.SubstituteText( localizedText, new Pair<string, string>("firstName", (trackObject as HumanAI).firstName), (trackObject as HumanAI).gender );
		}
		// Each case picks the image and whether the message is modal. Unlisted types throw after
		// trackObject and helpMenuPage have been stored but before any text changes.
		isModal = false;
		switch ( type ) {
		case GameMessageType.BreakdownAttackFriends:
			isModal = true;
			image.sprite = breakdownAttackFriends;
			break;
		case GameMessageType.BreakdownRefusingWork:
			image.sprite = breakdownRefusingWork;
			break;
		case GameMessageType.BreakdownDestroyFurniture:
			image.sprite = breakdownDestroyFurniture;
			break;
		case GameMessageType.BreakdownLazyDay:
			image.sprite = breakdownLazyDay;
			break;
		case GameMessageType.GoblinsAttacking:
			isModal = true;
			image.sprite = fighting;
			break;
		case GameMessageType.MigrantsArrived:
			isModal = true;
			image.sprite = migrants;
			break;
		case GameMessageType.TraderArrived:
			isModal = true;
			image.sprite = traderArrived;
			break;
		case GameMessageType.TutorialFood:
		case GameMessageType.TutorialHealing:
		case GameMessageType.TutorialScience:
		case GameMessageType.TutorialMigrants:
		case GameMessageType.TutorialCameraRotation:
		case GameMessageType.TutorialBuildConstruction:
		case GameMessageType.TutorialDeleteConstruction:
		case GameMessageType.TutorialProfessions:
		case GameMessageType.TutorialLeftClickSelect:
		case GameMessageType.TutorialRightClickCommand:
		case GameMessageType.TutorialHelpMenu:
		case GameMessageType.TutorialEquipment:
		case GameMessageType.TutorialMovingFurniture:
			image.sprite = tutorial;
			break;
		case GameMessageType.TechnologyUnlocked:
			image.sprite = research;
			break;
		case GameMessageType.JoinForum:
			image.sprite = forum;
			urlToOpen = "https://forum.colony-game.example";
			break;
		case GameMessageType.SupportDevelopment:
			image.sprite = forum;
			urlToOpen = "https://colony-game.example/store";
			// Whole hours played, rounded down: 7199 seconds gives 1.
			int hours = Mathf.FloorToInt( TimeManager.totalPlayTime / ( 60f * 60f ) );
			localizedText = Helper.SubstituteText( localizedText, new Pair<string,string>("hours", hours.ToString()));
			isModal = true;
			break;
		case GameMessageType.BugInfestation:
			isModal = true;
			image.sprite = bugs;
			break;
		case GameMessageType.LimpingBecauseOfBadSplintTreatment:
			image.sprite = limping;
			break;
		default: throw new Exception("No sprite for game message type: " + type);
		}
		titleText.text = localizedTitle;
		descriptionText.text = localizedText;
		// The button appears only when it has something to do, and its label follows the same
		// precedence as OnAdditionalInfoButton.
		additionalInfoButton.gameObject.SetActive( this.trackObject != null || this.helpMenuPage != HelpMenu.Page.None || urlToOpen != null );
		if ( this.trackObject != null ) {
			additionalInfoButton.transform.GetChild(0).GetComponent<Text>().text = Localization.GetText( "view" );
		}
		else if ( this.helpMenuPage != HelpMenu.Page.None ) {
			additionalInfoButton.transform.GetChild(0).GetComponent<Text>().text = Localization.GetText( "info" );
		}
		else if ( urlToOpen != null ) {
			additionalInfoButton.transform.GetChild(0).GetComponent<Text>().text = Localization.GetText( "openWebsiteShort" );
		}
		backgroundPanel.SetActive(true);
		// Only modal messages enable the background panel's Image; non-modal ones keep the panel
		// active without it.
		backgroundPanel.GetComponent<Image>().enabled = isModal;
		GetComponent<RectTransform>().anchoredPosition = new Vector3( isModal ? 0 : 600, 0f, 0f ); // Fix for RectTransform not being properly positioned on apple ARM chip.
		// While a test is running, modal messages neither pause time nor take the modal slot.
		if ( isModal && !TestManager.IsRunningTest() ) {
			// Registering closes any other modal element that was open.
			ModalManager.SetModalElement(this);
			timeBeforeEnable = timeManager.timeState;
			timeManager.SetTimeState(TimeState.Paused, false, false);
		}
		// Rebuilds the layout immediately so the new texts are sized in this frame.
		LayoutRebuilder.ForceRebuildLayoutImmediate( gameObject.GetComponent<RectTransform>() );
		// Recorded in unscaled time, which Time.timeScale does not affect.
		lastMessageTime = Time.unscaledTime;
	}

	public static void ShowMessage(GameMessageType type, ITransformObject trackObject = null, HelpMenu.Page helpMenuPage = HelpMenu.Page.None, string title = null, string description = null) {
		if ( instance == null ) {
			return;
		}
		instance.ShowMessageImpl( type, trackObject, helpMenuPage, title, description );
		switch ( type ) {
		case GameMessageType.TechnologyUnlocked:
			UIAudioSource.PlayAudioClip( UISound.TechnologyUnlocked );
			break;
		case GameMessageType.GoblinsAttacking:
			UIAudioSource.PlayAudioClip( UISound.GoblinsAttacking );
			break;
		case GameMessageType.MigrantsArrived:
			UIAudioSource.PlayAudioClip( UISound.MigrantsArrived );
			break;
		case GameMessageType.TraderArrived:
			// A trader arrival reuses the migrants sound.
			UIAudioSource.PlayAudioClip( UISound.MigrantsArrived );
			break;
		default:
			UIAudioSource.PlayAudioClip( UISound.NotificationGeneric );
			break;
		}
	}

	public static float GetLastMessageTime() {
		if ( instance == null ) {
			// Returns 0 while no panel exists.
			return 0f;
		}
		return instance.lastMessageTime;
	}

	private void OnDisable() {
		if ( timeManager.timeState == TimeState.Paused ) {
			// Resumes at Normal unless time was already paused before the modal message. An
			// earlier state other than Paused also comes back as Normal.
			timeManager.SetTimeState( timeBeforeEnable == TimeState.Paused ? TimeState.Paused : TimeState.Normal, true, false );
		}
		// Frees the modal slot only if this panel holds it.
		ModalManager.SetNotModalElement( this );
	}

	public void Close() {
		backgroundPanel.SetActive( false );
	}
}
