/*
 * Keeps every localized string in a static table of string ID to per-language text. Awake builds
 * it from the LocalizationInfo doc, then overlays the LocalizationUpdateInfo doc, and it is
 * rebuilt whenever the update doc is reported changed. currentLanguage is static, so
 * GetLocalizedString works without the instance; SetLanguage changes it and raises
 * LanguageChangedDelegate. LocalizedText components subscribe to that delegate and rewrite their
 * UI Text from a string ID plus optional prefix and postfix. The table is null until Awake has
 * run, so lookups must come after it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using System;

public class LocalizationModel : Singleton<LocalizationModel>, ISavableGlobal
{
    public static Language currentLanguage { get; private set; }
    public System.Action<Language> LanguageChangedDelegate;

    private static Dictionary<string, Dictionary<Language, string>> localizations;
    /// <summary>
    /// Used only as the starting capacity of each row's language dictionary.
    /// </summary>
    private static int NUM_OF_LANGUAGES = Enum.GetValues(typeof(Language)).Length;

    void Awake()
    {
        // GameController.instance must already exist when this Awake runs.
        GameController.instance.InfoDocUpdatedDelegate += InfoDocUpdatedHandler;
        ParseLocalizationInfoDoc();
    }

    void OnDestroy()
    {
        GameController.instance.InfoDocUpdatedDelegate -= InfoDocUpdatedHandler;
    }

    #region For debug change language
    void Update()
    {
        // Test mode only: each backtick press moves to the next language value and notifies
        // listeners as SetLanguage does.
        if (GameModel.isTestMode && Input.GetKeyDown("`"))
        {
            int languageInt = (int)currentLanguage;
            languageInt += 1;
            // The wrap at 16 matches the sixteen languages filled per row in
            // ParseLocalizationInfoDoc.
            if (languageInt >= 16)
            {
                languageInt = 0;
            }
            currentLanguage = (Language)languageInt;
            SetLanguage(currentLanguage);

            Debug.LogError(currentLanguage);
        }
    }
    #endregion 

    #region Save & Load Data
    public SaveDict GetSaveDictGlobal()
    {
        SaveDict saveDict = new SaveDict();
        saveDict["currentLanguage"] = currentLanguage;
        return saveDict;
    }

    /// <summary>
    /// The saved language is not read back: loading sets English and notifies listeners.
    /// </summary>
    public void LoadSaveDictGlobal(SaveDict saveDict)
    {
        SetLanguage(Language.English);
    }
    #endregion

    #region Localization
    private void ParseLocalizationInfoDoc()
    {
        // A new table replaces the old one on each parse, so IDs removed from the docs disappear
        // on refresh.
        localizations = new Dictionary<string, Dictionary<Language, string>>(2000);

        InfoDoc infoDoc = InfoDocs.GetInfoDoc("LocalizationInfo");
        for (int row = 0; row < infoDoc.GetRowCount(); row++)
        {
            string stringID;
            // Rows without a StringID cell are skipped.
            if (!infoDoc.TryGetCell(row, "StringID", out stringID)) continue;

            Dictionary<Language, string> localizationDict = new Dictionary<Language, string>(NUM_OF_LANGUAGES);
            localizationDict.Add(Language.English, infoDoc.GetCellString(row, "English"));
            localizationDict.Add(Language.ChineseTrad, infoDoc.GetCellString(row, "ChineseTrad"));
            localizationDict.Add(Language.ChineseSimp, infoDoc.GetCellString(row, "ChineseSimp"));
            localizationDict.Add(Language.Japanese, infoDoc.GetCellString(row, "Japanese"));
            localizationDict.Add(Language.Korean, infoDoc.GetCellString(row, "Korean"));
            localizationDict.Add(Language.Danish, infoDoc.GetCellString(row, "Danish"));
            localizationDict.Add(Language.Dutch, infoDoc.GetCellString(row, "Dutch"));
            localizationDict.Add(Language.French, infoDoc.GetCellString(row, "French"));
            localizationDict.Add(Language.German, infoDoc.GetCellString(row, "German"));
            localizationDict.Add(Language.Italian, infoDoc.GetCellString(row, "Italian"));
            localizationDict.Add(Language.Norwegian, infoDoc.GetCellString(row, "Norwegian"));
            localizationDict.Add(Language.Russian, infoDoc.GetCellString(row, "Russian"));
            localizationDict.Add(Language.Spanish, infoDoc.GetCellString(row, "Spanish"));
            localizationDict.Add(Language.Swedish, infoDoc.GetCellString(row, "Swedish"));
            localizationDict.Add(Language.Turkish, infoDoc.GetCellString(row, "Turkish"));
            localizationDict.Add(Language.Portuguese, infoDoc.GetCellString(row, "Portuguese"));

            // A duplicate ID in the base doc keeps the later row, logged in test mode.
            if (localizations.ContainsKey(stringID))
            {
                if (GameModel.isTestMode)
                {
                    Debug.LogError("Duplicated Localization Key:" + stringID);
                }
                localizations[stringID] = localizationDict;
            }
            else
            {
                localizations.Add(stringID, localizationDict);                
            }
        }

        // Read after the base doc, so its rows replace base entries with the same ID, without any
        // log.
        InfoDoc updateInfoDoc = InfoDocs.GetInfoDoc("LocalizationUpdateInfo");
        for (int row = 0; row < updateInfoDoc.GetRowCount(); row++)
        {
            string stringID;
            if (!updateInfoDoc.TryGetCell(row, "StringID", out stringID)) continue;

            Dictionary<Language, string> localizationDict = new Dictionary<Language, string>(NUM_OF_LANGUAGES);
            localizationDict.Add(Language.English, updateInfoDoc.GetCellString(row, "English"));
            localizationDict.Add(Language.ChineseTrad, updateInfoDoc.GetCellString(row, "ChineseTrad"));
            localizationDict.Add(Language.ChineseSimp, updateInfoDoc.GetCellString(row, "ChineseSimp"));
            localizationDict.Add(Language.Japanese, updateInfoDoc.GetCellString(row, "Japanese"));
            localizationDict.Add(Language.Korean, updateInfoDoc.GetCellString(row, "Korean"));
            localizationDict.Add(Language.Danish, updateInfoDoc.GetCellString(row, "Danish"));
            localizationDict.Add(Language.Dutch, updateInfoDoc.GetCellString(row, "Dutch"));
            localizationDict.Add(Language.French, updateInfoDoc.GetCellString(row, "French"));
            localizationDict.Add(Language.German, updateInfoDoc.GetCellString(row, "German"));
            localizationDict.Add(Language.Italian, updateInfoDoc.GetCellString(row, "Italian"));
            localizationDict.Add(Language.Norwegian, updateInfoDoc.GetCellString(row, "Norwegian"));
            localizationDict.Add(Language.Russian, updateInfoDoc.GetCellString(row, "Russian"));
            localizationDict.Add(Language.Spanish, updateInfoDoc.GetCellString(row, "Spanish"));
            localizationDict.Add(Language.Swedish, updateInfoDoc.GetCellString(row, "Swedish"));
            localizationDict.Add(Language.Turkish, updateInfoDoc.GetCellString(row, "Turkish"));
            localizationDict.Add(Language.Portuguese, updateInfoDoc.GetCellString(row, "Portuguese"));

            if (localizations.ContainsKey(stringID))
            {
                localizations[stringID] = localizationDict;
            }
            else
            {
                localizations.Add(stringID, localizationDict);
            }
        }
    }

    /// <summary>
    /// Only a change to the update doc triggers a rebuild, which rereads both docs; it does not
    /// raise LanguageChangedDelegate, so LocalizedText labels keep their text until a language
    /// change or setter call.
    /// </summary>
    private void InfoDocUpdatedHandler(string docName)
    {
        if (docName == "LocalizationUpdateInfo")
        {
            if (GameModel.isTestMode)
            {
                Debug.Log("LocalizationUpdateInfo Updated. Refreshing Localizations...");
            }
            ParseLocalizationInfoDoc();
        }
    }

   	/// <summary>
   	/// Chinese maps to ChineseTrad, and any language not listed, English included, falls back to
   	/// English; ChineseSimp is never returned here.
   	/// </summary>
   	public Language GetDefaultLanguage()
	{
		SystemLanguage systemLanguage = Application.systemLanguage;

		Language result = Language.English;
		switch (systemLanguage)
		{
		case SystemLanguage.Chinese:
			result = Language.ChineseTrad;
			break;
		case SystemLanguage.Japanese:
			result = Language.Japanese;
			break;
		case SystemLanguage.Swedish:
			result = Language.Swedish;
			break;
		case SystemLanguage.French:
			result = Language.French;
			break;
		case SystemLanguage.German:
			result = Language.German;
			break;
		case SystemLanguage.Spanish:
			result = Language.Spanish;
			break;
		case SystemLanguage.Korean:
			result = Language.Korean;
			break;
		case SystemLanguage.Russian:
			result = Language.Russian;
			break;
        case SystemLanguage.Italian:
            result = Language.Italian;
            break;
        case SystemLanguage.Danish:
            result = Language.Danish;
            break;
        case SystemLanguage.Dutch:
            result = Language.Dutch;
            break;
        case SystemLanguage.Turkish:
            result = Language.Turkish;
            break;
		case SystemLanguage.Norwegian:
			result = Language.Norwegian;
			break;
        case SystemLanguage.Portuguese:
            result = Language.Portuguese;
            break;
		}
		return result;
	}

    public void SetLanguage(Language iLanguage)
    {
        currentLanguage = iLanguage;
        if (LanguageChangedDelegate != null) LanguageChangedDelegate(currentLanguage);
    }

    /// <summary>
    /// An unknown ID returns the ID itself, so a missing key shows up on screen as its raw ID.
    /// </summary>
    public static string GetLocalizedString(string iStringID)
    {
        if (localizations.ContainsKey(iStringID))
        {
            return localizations[iStringID][currentLanguage];
        }
        else
        {
            return iStringID;
        }
    }

    /// <summary>
    /// Same lookup for an explicit language, leaving currentLanguage unchanged.
    /// </summary>
    public string GetLocalizedString(string iStringID, Language iLanguage)
    {
        if (localizations.ContainsKey(iStringID))
        {
            return localizations[iStringID][iLanguage];
        }
        else
        {
            return iStringID;
        }
    }

    public bool LocalizedStringExist(string iStringID)
    {
        return (localizations.ContainsKey(iStringID));
    }
    #endregion
}

/// <summary>
/// Rewrites a UI Text from stringID, prefix and postfix whenever the language changes.
/// </summary>
public class LocalizedText : MonoBehaviour
{
    public UnityEngine.UI.Text targetText;
    public string stringID;
    public string prefix;
    public string postfix;

    void Awake()
    {
        // Falls back to a Text on the same GameObject; with none found it never subscribes and
        // UpdateLanguage does nothing.
        if (targetText == null)
        {
            targetText = GetComponent<UnityEngine.UI.Text>();
        }

        if (targetText != null)
        {
            LocalizationModel.instance.LanguageChangedDelegate += UpdateLanguage;
        }
    }

    void OnDestroy()
    {
        // Removing a handler that was never added does nothing in C#, so this also runs when Awake
        // found no Text.
        LocalizationModel.instance.LanguageChangedDelegate -= UpdateLanguage;
    }

    /// <summary>
    /// Subscribing in Awake catches only later changes, so the current language is applied once
    /// here.
    /// </summary>
    void Start()
    {
        UpdateLanguage(LocalizationModel.currentLanguage);
    }

    void UpdateLanguage(Language language)
    {
        if (targetText == null)
        {
            return;
        }

        // Example: a localized "Gold" with prefix "+" and postfix "!" becomes "+Gold!".
        StringBuilder builder = new StringBuilder(LocalizationModel.GetLocalizedString(stringID));
        if (!string.IsNullOrEmpty(prefix))
        {
            builder.Insert(0, prefix);
        }
        if (!string.IsNullOrEmpty(postfix))
        {
            builder.Append(postfix);
        }

        targetText.text = builder.ToString();
    }

    public void SetPrefix(string s)
    {
        prefix = s;
        UpdateLanguage(LocalizationModel.currentLanguage);
    }

    public void SetPostfix(string s)
    {        
        postfix = s;
        UpdateLanguage(LocalizationModel.currentLanguage);
    }

    /// <summary>
    /// Unlike SetPrefix and SetPostfix, the text is rebuilt only when needToUpdateLanguage is true.
    /// </summary>
    public void SetStringID(string s, bool needToUpdateLanguage = false)
    {        
        stringID = s;

        if (needToUpdateLanguage)
        {
            UpdateLanguage(LocalizationModel.currentLanguage);
        }
    }
}
