/*
 * Lets the player view and rename one HumanAI in a modal panel: Init fills the fields and takes
 * modal focus, SaveChanges writes the name back and closes, and disabling releases the modal and
 * escape registrations.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CharacterInfoPanel : MonoBehaviour, ModalElement, EscapableMenu
{
	public RawImage portraitImage;
	public InputField nameInput;
	public Text historyText;
	public Button exitButton;
	public Button saveChangesButton;

	private HumanAI human;

	private void Awake()
	{
		nameInput.onEndEdit.AddListener(NameEdited);
		saveChangesButton.onClick.AddListener(SaveChanges);
		exitButton.onClick.AddListener(Exit);
	}

	public void Init(HumanAI human)
	{
		this.human = human;

		portraitImage.texture = human.iconTexture;
		nameInput.text = human.GetFullName();
		UpdateHistoryText();

		ModalManager.SetModalElement(this);
	}

	private void NameEdited(string name)
	{
		UpdateHistoryText();
	}

	private void UpdateHistoryText()
	{
	}

	void SaveChanges()
	{
		var name = nameInput.text;
		// Empty input restores the current name and leaves the panel open.
		if (name.Length == 0)
		{
			nameInput.text = human.GetFullName();
			return;
		}

		// Splits at the first space only, so "Ada Lee Gray" gives "Ada" and "Lee Gray"; a leading
		// space (index 0) keeps the whole text as the first name.
		var indexOfSpace = name.IndexOf(' ');
		if (indexOfSpace > 0)
		{
			human.SetName(
				name.Substring(0, indexOfSpace),
				name.Substring(indexOfSpace + 1, name.Length - indexOfSpace - 1)
			);
		}
		else
		{
			human.SetName(name, "");
		}

		Exit();
	}

	void OnEnable()
	{
		IngameMainMenuHandler.escapableMenus.Add(this);
	}

	public bool Escape()
	{
		// Reports whether the panel was showing before closing it.
		var wasOpened = gameObject.activeInHierarchy;
		Exit();
		return wasOpened;
	}

	void OnDisable()
	{
		ModalManager.SetNotModalElement(this);
		IngameMainMenuHandler.escapableMenus.Remove(this);
		human = null;
	}

	public void Exit()
	{
		gameObject.SetActive(false);
	}

	public void Close() => Exit();
}
