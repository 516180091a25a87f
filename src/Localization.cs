/*
 * Builds in-memory tables of translated texts and gender word maps from JSON files, and answers
 * text lookups for the current language. Init reads an optional custom.txt beside the game data
 * folder. When that file names a language for the running game version, each file is first read
 * from the external localization folder, and the bundled resource is used if that read fails.
 * AddLoadedData merges every base file, then the mod localizations from AssetBundleLoader, into
 * per-language dictionaries and counts the keys the custom language lacks. Lookups run Init lazily
 * on first use, and Refresh reruns it to rebuild the tables.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

// Defines ways to get localized texts.
public class Localization
{
    /// <summary>
    /// Number of entries seen per language id across all loaded files, including ids that do not
    /// parse as a Language and are otherwise ignored.
    /// </summary>
    public static Dictionary<string, int> languageIdCounts { get; private set; }
    /// <summary>
    /// Language id taken from the fourth line of custom.txt, or null when there is no usable custom
    /// translation.
    /// </summary>
    public static string customLanguageId { get; private set; }
    /// <summary>
    /// Message from the last failure to read custom.txt or an external file; a later failure
    /// overwrites an earlier one.
    /// </summary>
    public static string customLocalizationLoadError { get; private set; }
    /// <summary>
    /// For each source file, how many keys have no entry for the custom language id; all mod files
    /// count under one shared name.
    /// </summary>
    public static Dictionary<string, int> customMissingCountsPerFile { get; private set; }
    /// <summary>
    /// First key found without the custom language id in each source file, kept as an example.
    /// </summary>
    public static Dictionary<string, string> customMissingKeysExamples { get; private set; }

    /// <summary>
    /// Translations by language, then by key. It stays null until Init runs, and lookups test that
    /// to trigger lazy loading.
    /// </summary>
    static Dictionary<Language, Dictionary<string, string>> data;
    /// <summary>
    /// Gender word maps by language, then by gender; Init replaces the map per language rather than
    /// recreating this table.
    /// </summary>
    static Dictionary<Language, Dictionary<Gender, Dictionary<string, string>>> genderDictionary = new Dictionary<Language, Dictionary<Gender, Dictionary<string, string>>>();
    /// <summary>
    /// German until Init or SetLanguage changes it.
    /// </summary>
    static Language currentLanguage = Language.German;


    /// <summary>
    /// Base names of the JSON files, loaded in this order; a key defined in several files keeps the
    /// text from the last one.
    /// </summary>
    static readonly string[] localizationFiles = new string[] {
        "effects",
        "equipment",
        "gameConstructionObjects",
        "gameObjects",
        "moods",
        "professions",
        "skills",
        "thoughts",
        "uiGeneral",
        "wishes",
        "encyclopedia",
        "expectations",
        "gameMessages",
        "interactions",
        "names",
        "resources",
        "tech",
        "traits",
        "uiIngame"
    };

    public static void SetLanguage(Language language)
    {
        // While a custom language id is loaded, every requested language is replaced by Custom.
        if (customLanguageId != null)
            currentLanguage = Language.Custom;
        else
        {
            if (language == Language.Custom)
                language = Language.English;   // Like this because when a custom language is removed, the settings will still refer to the Custom language setting, and this would break the game.
            currentLanguage = language;
        }
    }

    public static void Refresh()
    {
        Init();
    }

    static void Init()
    {
        customLocalizationLoadError = null;
        customLanguageId = null;
        customMissingCountsPerFile = new Dictionary<string, int>();
        customMissingKeysExamples = new Dictionary<string, string>();

        // Runs while customLanguageId is still null, so a stored Custom setting maps to English
        // here; the check below switches to Custom if custom.txt is valid.
        SetLanguage(SettingsHandler.GetCurrentSettings().GetLanguage());

        data = new Dictionary<Language, Dictionary<string, string>>();
        languageIdCounts = new Dictionary<string, int>();

        customLanguageId = GetCustomLanguageId();
        if (customLanguageId != null)
        {
            SetLanguage(Language.Custom);
            // Makes sure a Custom table exists even if no file has entries for the custom id, so
            // GetText finds the language.
            data[Language.Custom] = new Dictionary<string, string>();
        }

        foreach (string localizationFile in localizationFiles)
        {
            Dictionary<string, Dictionary<string, string>> loadedData = null;

            // Load custom localization
            if (customLanguageId != null)
            {
                string filePath = Application.dataPath + "/../localization/" + localizationFile + ".json";
                try
                {
                    // Expected shape is key to a map of language id to text, e.g. {"point":
                    // {"english": "point"}}.
                    loadedData = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(filePath));
                }
                catch (Exception e)
                {
                    // A failed external read leaves loadedData null, so the bundled resource below
                    // is used for this file only.
                    customLocalizationLoadError = "Couldn't load custom language file in " + filePath + " Error:\n" + e.Message;
                }
            }

            // Load normal localization
            if (loadedData == null)
            {
                // Bundled copy under Resources/localization, used when no custom language is set
                // or when its external file failed to load.
                TextAsset file = Resources.Load("localization/" + localizationFile) as TextAsset;
                try
                {
                    loadedData = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(file.text);
                }
                catch (Exception)
                {
                }
            }

            // The file name is passed so that missing custom entries are counted per file.
            AddLoadedData(loadedData, localizationFile);
        }

        // Gender
        {
            Dictionary<string, Dictionary<string, Dictionary<string, string>>> loadedGenderDictionary = null;
            // Load custom localization
            if (customLanguageId != null)
            {
                string filePath = Application.dataPath + "/../localization/genderDictionary.json";
                try
                {
                    loadedGenderDictionary = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, Dictionary<string, string>>>>(File.ReadAllText(filePath));
                }
                catch (Exception e)
                {
                    customLocalizationLoadError = "Couldn't load custom language file in " + filePath + " Error:\n" + e.Message;
                }
            }

            // Load regular file
            if (loadedGenderDictionary == null)
            {
                // Bundled gender map, used when there is no custom id or when the external copy
                // failed to load.
                TextAsset file = Resources.Load("localization/genderDictionary") as TextAsset;
                loadedGenderDictionary = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, Dictionary<string, string>>>>(file.text);
            }

            foreach (KeyValuePair<string, Dictionary<string, Dictionary<string, string>>> keyValuePair in loadedGenderDictionary)
            {
                Language language;
                // Top-level keys are language ids. The custom id maps to Custom, other ids are
                // parsed ignoring case, and ids that match no Language value are skipped.
                if (keyValuePair.Key == customLanguageId)
                {
                    language = Language.Custom;
                }
                else
                {
                    try
                    {
                        language = (Language) Enum.Parse(typeof(Language), keyValuePair.Key, true);
                    }
                    catch (ArgumentException)
                    {
                        continue;
                    }
                }
                // Replaces any earlier map for this language, so genders left from a previous load
                // are dropped.
                genderDictionary[language] = new Dictionary<Gender, Dictionary<string, string>>();

                foreach (KeyValuePair<string, Dictionary<string, string>> genderDictionaryEntry in keyValuePair.Value)
                {
                    Gender gender;
                    try
                    {
                        // Gender names parse ignoring case; entries that match no Gender value are
                        // skipped.
                        gender = (Gender) Enum.Parse(typeof(Gender), genderDictionaryEntry.Key, true);
                    }
                    catch (ArgumentException)
                    {
                        continue;
                    }
                    genderDictionary[language][gender] = genderDictionaryEntry.Value;
                }
            }

            // A custom translation without its own gender map reuses the English one, and both
            // keys then refer to the same dictionary object.
            if (customLanguageId != null && !genderDictionary.ContainsKey(Language.Custom) && genderDictionary.ContainsKey(Language.English))
            {
                genderDictionary[Language.Custom] = genderDictionary[Language.English];
            }

            // Load other languages
            foreach (TextAsset localization in AssetBundleLoader.GetLocalizations())
            {
                // Mod localizations use the same key-to-language shape and load after the base
                // files, so their texts replace base texts that have the same key.
                Dictionary<string, Dictionary<string, string>> keyValuePairs = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(localization.text);
                AddLoadedData(keyValuePairs, "some mod file");
            }
        }
    }

    /// <summary>
    /// Merges one file into data. For {"hello": {"English": "Hi", "foo": "Yo"}} with no custom id,
    /// both ids are counted, English["hello"] becomes "Hi", and foo is dropped because it names no
    /// Language value.
    /// </summary>
    static void AddLoadedData(Dictionary<string, Dictionary<string, string>> loadedData, string filename)
    {
        foreach (KeyValuePair<string, Dictionary<string, string>> loadedLanguageData in loadedData)
        {
            string key = loadedLanguageData.Key;
            Dictionary<string, string> translationInLanguages = loadedLanguageData.Value;

            foreach (KeyValuePair<string, string> translationInLanguage in translationInLanguages)
            {
                // Remove this if you don't want to count comments per language (basically someone writing comments in their language, like // Traducción al Español)
                if (!languageIdCounts.ContainsKey(translationInLanguage.Key))
                {
                    languageIdCounts[translationInLanguage.Key] = 0;
                }

                languageIdCounts[translationInLanguage.Key]++;

                Language translationInLanguageLanguage;
                if (translationInLanguage.Key == customLanguageId)
                {
                    translationInLanguageLanguage = Language.Custom;
                }
                else
                {
                    try
                    {
                        translationInLanguageLanguage = (Language) Enum.Parse(typeof(Language), translationInLanguage.Key, true);
                    }
                    catch (ArgumentException)
                    {
                        continue;
                    }
                }
                string translationInLanguageText = translationInLanguage.Value;

                if (!data.ContainsKey(translationInLanguageLanguage))
                {
                    // New language tables ignore key case, so lookups of Hello and hello match the
                    // same entry.
                    data[translationInLanguageLanguage] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                }
                // A key seen again for the same language overwrites the earlier text.
                data[translationInLanguageLanguage][key] = translationInLanguageText;
            }

            // Applies only when a custom id is loaded; the id has to appear exactly as written in
            // custom.txt, because the parsed inner map compares keys case-sensitively.
            if (customLanguageId != null && !translationInLanguages.ContainsKey(customLanguageId))
            {
                #region custom missing count

                if (!customMissingCountsPerFile.ContainsKey(filename))
                {
                    customMissingCountsPerFile[filename] = 0;
                }

                customMissingCountsPerFile[filename]++;
                
                if (!customMissingKeysExamples.ContainsKey(filename))
                {
                    // Only the first missing key of each file is kept.
                    customMissingKeysExamples[filename] = key;
                }

                #endregion
            }
        }
    }

    public static bool IsTryingCustomTranslation()
    {
        // Also true when custom.txt was rejected and another language is active, because the load
        // error is set.
        return currentLanguage == Language.Custom || customLocalizationLoadError != null;
    }

    /// <summary>
    /// custom.txt needs at least four lines: the second must equal Application.version and the
    /// fourth is returned as the language id, while the first and third are not read. A short file
    /// or a version mismatch records an error and returns null.
    /// </summary>
    static string GetCustomLanguageId()
    {
        string folderPath = Application.dataPath + "/../localization/";
        // If there is no custom.txt, there is no custom translation and no error is recorded.
        if (!File.Exists(folderPath + "custom.txt")) return null;
        string[] contents = File.ReadAllLines(folderPath + "custom.txt");

        if (contents.Length < 4)
        {
            customLocalizationLoadError = "custom.txt format is wrong.";
            return null;
        }

        if (contents[1] != Application.version)
        {
            customLocalizationLoadError = "custom.txt game version '" + contents[1] + "' does not match actual game version " + Application.version;
            return null;
        }

        return contents[3];
    }

    /// <summary>
    /// Initializes on first use, then returns the map for the current language; the indexers throw
    /// KeyNotFoundException if that language or gender has no entry.
    /// </summary>
    public static Dictionary<string, string> GetGenderDict(Gender gender)
    {
        if (data == null)
        {
            Init();
            return GetGenderDict(gender);
        }
        else
        {
            return genderDictionary[currentLanguage][gender];
        }
    }

    public static string GetText(string key, Gender gender)
    {
        // Looks the text up with the usual fallbacks, then passes it to Helper.SubstituteText
        // together with the current language's map for this gender.
        return Helper.SubstituteText(GetText(key), genderDictionary[currentLanguage][gender]);
    }

    /// <summary>
    /// Initializes lazily, then resolves the key in the current language, falling back to English
    /// and then to the literal "No translation". The recursive call happens at most once, because
    /// Init sets data.
    /// </summary>
    public static string GetText(string key)
    {
        if (data == null)
        {
            Init();
            return GetText(key);
        }

        // Throws when no file supplied any text for the current language.
        if (!data.ContainsKey(currentLanguage))
        {
            throw new Exception("Data doesn't contain language " + currentLanguage);
        }

        if (!data[currentLanguage].ContainsKey(key))
        {
            // Requires an English table; without English data this indexer throws.
            if (data[Language.English].ContainsKey(key))
            {
                return data[Language.English][key];
            }
            else
            {
                return "No translation";
            }
        }
        return data[currentLanguage][key];
    }

    /// <summary>
    /// Checks the current language only, without the English fallback that GetText uses.
    /// </summary>
    public static bool HasText(string key)
    {
        if (data == null)
        {
            Init();
        }

        return data[currentLanguage].ContainsKey(key);
    }

    /// <summary>
    /// Only 1 and -1 use the singular key, while 0, 2 and -3 use the plural one; for example, 3
    /// gives "3 " followed by the text for points.
    /// </summary>
    public static string GetXPoints(int points)
    {
        if (points == -1 || points == 1)
        {
            return points + " " + GetText("point");
        }
        else
        {
            return points + " " + GetText("points");
        }

    }
}
