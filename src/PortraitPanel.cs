/*
 * Shows one colonist's portrait entry: name, profession icon, mood and expectation icons with
 * tooltips, a background coloured by control mode, a health fill and greying while locked up.
 * SetHuman binds the colonist and subscribes to name changes, and each name change forces a full
 * refresh. OnDestroy removes that listener. UpdateUI reads the colonist directly, so it needs
 * SetHuman first. Tooltips are rebuilt only when the chosen sprite or the locked-up state changes,
 * or when a refresh is forced.
 */
using UnityEngine;
using UnityEngine.UI;

public class PortraitPanel : MonoBehaviour
{
	public RawImage			portrait;
	public GameObject		exclamationMark;
	public Text				nameText;
	public Image			moodImage;
	public Image			expectationImage;
	public Image			professionImage;
	public Image			maskBackgroundPanel;
	public Image			lifeFrame;

	public GreyablePanel	greyablePanel;

	public Color			maskBackgroundCivilianModeColor;
	public Color			maskBackgroundCombatModeColor;

	public Sprite			goodSmiley;
	public Sprite			badSmiley;
	public Sprite			terribleSmiley;
	public Sprite			breakdownSmiley;

	public Sprite			goodExpectations;
	public Sprite			neutralExpectations;
	public Sprite			badExpectations;

	public HumanAI			human;

	/// <summary>
	/// Cached from the previous UpdateUI call so unchanged tooltips are not rebuilt.
	/// </summary>
	private Sprite			lastMoodSprite;
	private Sprite			lastExpectationSprite;
	private bool			wasLockedUp;
	
	public void SetHuman(HumanAI human)
	{
		this.human		= human;

		UpdateName(human);
		human.onNameChanged.AddListener(UpdateName);
	}

	private void OnDestroy()
	{
		if (human != null) {
			human.onNameChanged.RemoveListener(UpdateName);
		}
	}

	private void UpdateName(HumanAI human)
	{
		nameText.text = human.firstName;
		UpdateUI(true);
	}

	public void UpdateUI(bool forceFullUpdate = false)
	{
		bool	isLockedUp		= human.IsLockedUp();
		Sprite	professionSprite = Profession.GetProfessionSprite(human.profession.type);

		professionImage.sprite	= professionSprite;
		professionImage.gameObject.SetActive(professionSprite != null);

		Sprite	moodSprite;
		// An active bad or terrible mood event shows the breakdown icon first. Terrible potential
		// is tested before bad, so a colonist with both shows the terrible icon.
		if (human.thoughtSet.badMoodEvent || human.thoughtSet.terribleMoodEvent) {
			moodSprite			= breakdownSmiley;
		}
		else if (human.thoughtSet.PotentialForTerribleMoodEvent(human)) {
			moodSprite			= terribleSmiley;
		}
		else if (human.thoughtSet.PotentialForBadMoodEvent(human)) {
			moodSprite			= badSmiley;
		}
		else {
			moodSprite			= goodSmiley;
		}
		
		if ((moodSprite != lastMoodSprite || wasLockedUp != isLockedUp) || forceFullUpdate) {
			lastMoodSprite = moodSprite;
			moodImage.sprite = moodSprite;

			string moodText	= null;
			// While locked up, the locked-up text replaces every mood description, whatever the
			// sprite.
			if (isLockedUp) {
				moodText	= Localization.GetText("moodDesc_LockedUp");

			}
			else if (moodSprite == goodSmiley) {
				moodText	= Localization.GetText("moodDesc_Good");
			}
			else if (moodSprite == badSmiley) {
				moodText	= Localization.GetText("moodDesc_Bad");
			}
			else if (moodSprite == terribleSmiley) {
				moodText	= Localization.GetText("moodDesc_Terrible");
			}
			else { // breakdown
				ColonistMoodEvent moodEvent	= human.thoughtSet.colonistMoodEvent;
				if (moodEvent == null) {
					moodText	= Localization.GetText("moodDesc_Breakdown");
				}
				else {
					// The mood event's own description gets firstName filled in, then passes
					// through the gendered substitution below like every other branch.
					moodText = Helper.SubstituteText(moodEvent.GetColonistMoodDescription(), new Pair<string, string>("firstName", human.firstName));
				}
			}

			moodText = Helper.SubstituteText(moodText, new Pair<string, string>("firstName", human.firstName), human.gender);
			moodImage.GetComponent<TooltipHoverable>().Init(Localization.GetText("mood"), moodText);
		}

		Sprite expectationSprite;

		// Any level other than Bad and Insufficient falls through to the good sprite.
		switch (human.expectations.GetSatisfactionLevel(human)) {
		case Expectation.SatisfactionLevel.Bad:
			expectationSprite = badExpectations;
			break;
		case Expectation.SatisfactionLevel.Insufficient:
			expectationSprite = neutralExpectations;
			break;
		default:	// Expectation.SatisfactionLevel.Awesome
			expectationSprite = goodExpectations;
			break;
		}

		if ((expectationSprite != lastExpectationSprite || wasLockedUp != isLockedUp) || forceFullUpdate) {
			lastExpectationSprite = expectationSprite;
			expectationImage.sprite = expectationSprite;

			string expectationText = null;

			if (isLockedUp) {
				expectationText = Localization.GetText("expectationDesc_LockedUp");
			}
			else if (expectationSprite == goodExpectations) {
				expectationText = Localization.GetText("expectationDesc_Good");
			}
			else if (expectationSprite == neutralExpectations) {
				expectationText = Localization.GetText("expectationDesc_Neutral");
			}
			else {
				expectationText = Localization.GetText("expectationDesc_Bad");
			}

			expectationText = Helper.SubstituteText(expectationText, new Pair<string, string>("firstName", human.firstName), human.gender);
			expectationImage.GetComponent<TooltipHoverable>().Init(Localization.GetText("expectations"), expectationText);
		}

		maskBackgroundPanel.color = human.controlMode == ControlMode.Civilian ? maskBackgroundCivilianModeColor : maskBackgroundCombatModeColor;
		lifeFrame.fillAmount = human.health / human.maxHealth;
		// Stored last so both change checks above compare against the state from the previous
		// call.
		wasLockedUp = isLockedUp;

		greyablePanel.SetGreyedOut(isLockedUp);
	}
}
