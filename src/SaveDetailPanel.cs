/*
 * Shows one save slot with its name, description and a load or overwrite button, and warns when
 * the mods recorded in the save differ from the mods active now. Clicking the button raises
 * onSaveClicked with the save name.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SaveDetailPanel : MonoBehaviour
{
	public SaveClickedEvent onSaveClicked = new SaveClickedEvent();
	public Text nameText;
	public Text dateText;
	public Text errorText;
	public Button rightButton;
	public Text buttonText;

	public string saveName {
		get;
		private set;
	}

	public SaveDescription saveDescription {
		get;
		private set;
	}

	private void OnEnable()
	{
		// Removing the listener first keeps repeated enables from stacking duplicate listeners,
		// which would fire the event more than once per click.
		rightButton.onClick.RemoveListener(new UnityEngine.Events.UnityAction(this.ButtonClicked));
		rightButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.ButtonClicked));
	}

	public void Init(string saveName, bool isSaving)
	{
		this.saveName = saveName;
		nameText.text = saveName;
		saveDescription = SaveLoadController.GetExistingSaveDescription(saveName);
		dateText.text = saveDescription.ToString();
		buttonText.text = isSaving ? Localization.GetText("overwriteSave") : Localization.GetText("loadSave");
		errorText.gameObject.SetActive(false);

		var activeModsInGame = AssetBundleLoader.loadedMods.Where(x => x.Value.active).Select(x => x.Key);
		// The mods are compared as sets, so order doesn't matter; only the same mod names on both
		// sides count as compatible.
		bool areModsSavegameCompatible = saveDescription.mods.SetEquals(activeModsInGame);
		if (!areModsSavegameCompatible)
		{
			errorText.gameObject.SetActive(true);
			string activeModsString = "";
			var count = 0;
			foreach (string m in saveDescription.mods)
			{
				// Joins the save's mods with commas and no trailing comma. For example, mods A, B
				// and C give "A, B, C".
				activeModsString += m + (count == saveDescription.mods.Count - 1 ? "" : ", ");
				count++;
			}
			// A save with no recorded mods shows the localized "no mods" text instead of an empty
			// list.
			if (count == 0)
			{
				activeModsString = Localization.GetText("noMods");
			}
			errorText.text = Localization.GetText("modsMayBeIncompatible") + " " + activeModsString;
		}
	}

	public void ButtonClicked()
	{
		onSaveClicked.Invoke(saveName);
	}
}
