/*
 * A dashboard for testing a custom translation. It deactivates itself unless a custom translation
 * is being tried, shows each language's key count as a percentage of the largest count, and names
 * the file with the most missing keys along with one example key. Refresh reloads the localization
 * and restarts the main menu background scene.
 */
using Newtonsoft.Json;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TranslatorsDashboard : MonoBehaviour
{
	public Text progressText;
	public Text missingTranslationsTitle;
	public Text missingTranslationsDesc;
	public Text errorText;
	public Button refreshButton;

	private void Awake()
	{
		if (!Localization.IsTryingCustomTranslation())
		{
			gameObject.SetActive(false);
		}
	}

	private void Start()
	{
		refreshButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.RefreshLocalization));
		Localization.Refresh();
		UpdateUI();
	}

	void RefreshLocalization()
	{
		Localization.Refresh();
		UnityEngine.SceneManagement.SceneManager.LoadScene("mainMenuBackground");
	}

	void UpdateUI()
	{
		if (Localization.customLocalizationLoadError == null)
		{
			string progressString = "";
			// Percentages are relative to the language with the most keys. For example, 800 of
			// 1000 keys shows "80.0%".
			int maxKeyCount = Localization.languageIdCounts.MaxBy(x => x.Value).Value;
			foreach (var v in Localization.languageIdCounts)
			{
				string percentage = (100f * v.Value / maxKeyCount).ToString("0.0") + "%";
				progressString += v.Key + ": " + percentage + "\n";
			}
			progressText.text = progressString;

			missingTranslationsTitle.text = "Infos about missing translations for " + Localization.customLanguageId;

			var mostMissingTranslations = Extensions.MaxBy(Localization.customMissingCountsPerFile, x => x.Value);
			// When MaxBy yields a pair with a null key, no file is reported as missing
			// translations.
			if (mostMissingTranslations.Key != null)
			{
				missingTranslationsDesc.text = mostMissingTranslations.Value + " translations missing in " + mostMissingTranslations.Key + ".json\nExample missing translation: '" + Localization.customMissingKeysExamples[mostMissingTranslations.Key] + "'";
			}
			else
			{
				missingTranslationsDesc.text = "Seems like the translation is complete! Well done!";
			}
			errorText.text = "No errors!";
		}
		else
		{
			// With a load error, no counts are shown, and the error message takes their place.
			progressText.text = "Can't calculate progress because of load errors";
			missingTranslationsTitle.text = "Info about missing translations for custom language";
			missingTranslationsDesc.text = "Can't load info because of load errors";
			errorText.text = Localization.customLocalizationLoadError;
		}
	}
}
