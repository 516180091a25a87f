/*
 * Shows the selected colonist's profession: title, specialization toggles, experience and
 * promotion, the next unlockable skills, and star levels on each profession choice. UpdateHuman
 * sets the colonist and moves the onShouldUpdateUI subscription from the previous one. Refresh has
 * two tiers: UpdateUIOnce rebuilds the title, toggles and promotion or dumb panels when the
 * colonist, their profession or that event changes, and UpdateUIContinuously refreshes experience,
 * skills and stars every frame. While the profession list is open, this panel sits in
 * IngameMainMenuHandler.escapableMenus so Escape can close the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ProfessionPanel : MonoBehaviour, EscapableMenu
{
	public Text professionTitle;
	public Button professionSelectionButton;
	public CustomSelectionPanel professionSelectionPanel;
	public CustomTogglePanel specializationTogglePanel;
	public SkillLevelDisplay skillLevelDisplay;

	public GameObject promotionPanel;

	public GameObject dumbPanel;
	public Text dumbPanelText;

	public Text experienceText;

	public Text unlockableSkill1;
	public Text unlockableSkill2;
	public Text unlockableSkill3;

	public Button promoteButton;

	private HumanAI human;

	private HumanAI lastHuman;

	private ProfessionType lastProfession;

	private void Start()
	{
		List<CustomSelectionButtonConfiguration> configs = new List<CustomSelectionButtonConfiguration>();
		ProfessionType[] types = (ProfessionType[])System.Enum.GetValues(typeof(ProfessionType));
		foreach (ProfessionType type in types)
		{
			if (type == ProfessionType.Soldier)
			{
				continue;
			}
			string title = Profession.GetProfessionName(type);
			string desc = Profession.GetProfessionDescription(type);
			// Icons are looked up by name as Sprites/<ProfessionType>Icon; Resources.Load gives
			// null when no such sprite exists.
			Sprite iconSprite = Resources.Load<Sprite>("Sprites/" + type.ToString() + "Icon");
			configs.Add(new CustomSelectionButtonConfiguration(title, title, desc, iconSprite));
		}
		professionSelectionPanel.SetEntries(configs, OnProfessionSelection);
		professionSelectionPanel.gameObject.SetActive(false);
		// The button toggles the list, and escapableMenus registration follows its new visibility.
		professionSelectionButton.onClick.AddListener(() => 
		{
			bool areWeEnabled = !professionSelectionPanel.gameObject.activeSelf;
			professionSelectionPanel.gameObject.SetActive(areWeEnabled);
			if (areWeEnabled)
			{
				IngameMainMenuHandler.escapableMenus.Add(this);
			}
			else
			{
				IngameMainMenuHandler.escapableMenus.Remove(this);
			}
		});

		promoteButton.onClick.AddListener(PromoteButtonTriggered);

		UpdateUIOnce();
		UpdateUIContinuously();
	}

	public void UpdateHuman(HumanAI human)
	{
		// The previous subscription is dropped before adding the new one. Passing the same
		// colonist again removes and re-adds one listener, and the change check below skips the
		// refresh.
		if (lastHuman != null)
		{
			lastHuman.onShouldUpdateUI.RemoveListener(UpdateUIWithHuman);
		}
		if (human != null)
		{
			human.onShouldUpdateUI.AddListener(UpdateUIWithHuman);
		}
		if (this.lastHuman != human)
		{
			this.human = human;
			this.lastHuman = human;
			UpdateUIOnce();
			UpdateUIContinuously();
			if (human != null)
			{
				skillLevelDisplay.UpdateUI(human, human.profession.type);
			}
		}
	}

	private void Update()
	{
		skillLevelDisplay.UpdateUI(human, human.profession.type);

		// The cached type makes a profession change rebuild the toggles once instead of every
		// frame.
		if (lastProfession != human.profession.type)
		{
			lastProfession = human.profession.type;
			UpdateUIOnce();
		}

		UpdateUIContinuously();
	}

	private void UpdateUIWithHuman(HumanAI human)
	{
		// Events from any colonist other than the one shown are ignored.
		if (human != this.human)
		{
			return;
		}
		UpdateUIOnce();
	}

	private void UpdateUIOnce()
	{
		//Make sure we don't crash because no human is there.
		if (human == null)
		{
			return;
		}

		professionTitle.text = human.profession.GetProfessionName();

		specializationTogglePanel.SetEntries(human.profession.GetSpecializationNames(), SetSpecializationActive);
		specializationTogglePanel.SetValues(human.profession.GetSpecializationValues());

		// A learning factor of at most 0.001 counts as unable to gain experience: the dumb panel
		// replaces the promotion panel. Its text substitutes the first name and uses the
		// colonist's gender.
		bool humanIsDumb = human.traitSet.GetLearningFactor() <= 0.001f;
		dumbPanel.SetActive(humanIsDumb);
		promotionPanel.SetActive(!humanIsDumb);
		dumbPanelText.text = Helper.SubstituteText(Localization.GetText("colonistIsDumbNoExperience"), new Pair<string, string>("firstName", human.firstName), human.gender);
	}

	private void SetSpecializationActive(int i, bool active)
	{
		human.profession.SetSpecializationActive(i, active, human);
	}

	private void UpdateUIContinuously()
	{
		//Make sure we don't crash because no human is there.
		if (human == null)
		{
			return;
		}

		//Promoting button
		float xp = human.profession.GetExperienceProgress(human.profession.type);
		// Negative progress hides both the experience text and the promote button. Progress of 0.5
		// shows them with the button disabled; the button becomes interactable only once progress
		// is past 0.9999999, which allows for float rounding just below 1.
		experienceText.gameObject.SetActive(xp >= 0.0f);
		promoteButton.gameObject.SetActive(xp >= 0.0f);
		experienceText.text = Localization.GetText("experienceAcroynom") + ": " + human.profession.GetExperiencePoints(human.profession.type) + " / " + human.profession.GetNextTargetExperience(human.profession.type);
		promoteButton.interactable = xp > 0.9999999f;
		//Update text color
		promoteButton.transform.GetChild(0).gameObject.GetComponent<ButtonTextStyle>().UpdateColor();

		//Skill Unlock
		List<Skill> skills = human.profession.GetNextUnlockedSkills(human.profession.type);
		// At most three upcoming skills are shown; any beyond the third get no label.
		unlockableSkill1.gameObject.SetActive(skills.Count >= 1);
		unlockableSkill2.gameObject.SetActive(skills.Count >= 2);
		unlockableSkill3.gameObject.SetActive(skills.Count >= 3);
		if (skills.Count >= 1)
		{
			unlockableSkill1.text = "- " + Profession.GetSkillTitle(skills[0]);
		}
		if (skills.Count >= 2)
		{
			unlockableSkill2.text = "- " + Profession.GetSkillTitle(skills[1]);
		}
		if (skills.Count >= 3)
		{
			unlockableSkill3.text = "- " + Profession.GetSkillTitle(skills[2]);
		}

		//Skill levels
		List<CustomSelectionButton> buttons = professionSelectionPanel.GetButtonObjects();
		ProfessionType[] types = (ProfessionType[])Enum.GetValues(typeof(ProfessionType));
		// Each profession button gets the colonist's star level for the profession at the same
		// index in the enum.
		for (int i = 0; i < buttons.Count; i++)
		{
			buttons[i].skillLevelDisplay.UpdateUI(human, types[i]);
		}
	}

	public void PromoteButtonTriggered()
	{
		human.profession.Promote(human.profession.type);
	}

	public void OnDisable()
	{
		professionSelectionPanel.gameObject.SetActive(false);
	}

	public void OnProfessionSelection(int idx)
	{
		// The index is looked up in the full list of ProfessionType values.
		human.profession.SetProfession((ProfessionType)Enum.GetValues(typeof(ProfessionType)).GetValue(idx), human);

		professionSelectionPanel.gameObject.SetActive(false);
	}

	public bool Escape()
	{
		// The return value reports whether the list was open before this call closed it.
		bool result = professionSelectionPanel.gameObject.activeInHierarchy;
		professionSelectionPanel.gameObject.SetActive(false);
		return result;
	}
}
