/*
 * Holds the player's persisted options as a singleton and pushes each change to the systems that
 * depend on it. Initialize runs LoadSettings, which reads every value from SaveManager with
 * defaults and applies them through the property setters, so RiverManager, the native notification
 * hook, the theme manager and the tracking component are updated as a side effect. It then
 * corrects the values for underage users and invalid themes. Setting Language derives LanguageID
 * and resets WordsList to that language's default, so a saved word list has to be applied after
 * the language. Word lists are stored as short string codes, converted by a pair of mapping
 * methods.
 */
using UnityEngine;
using System.Collections.Generic;

using cyteria.bellevo.framework;

namespace Systems
{
public class GameSettings : Singleton<GameSettings>, IInitializable, ILoggable
{
    private const string _unitIdInterstitial = "YOUR_INTERSTITIAL_AD_UNIT_ID";
    private const string _unitIdBanner = "YOUR_BANNER_AD_UNIT_ID";
    
    /// <summary>
    /// Built once per instance from Application.dataPath, and it already ends with a slash.
    /// </summary>
    private readonly string _dictionariesPath = Application.dataPath + "/Resources/Dictionaries/";
    public string UnitIdInterstitial { get { return _unitIdInterstitial; } }
    public string UnitIdBanner { get { return _unitIdBanner; } }
    public string DictionariesPath { get { return _dictionariesPath; } }

    public GameSettings()
    {

    }
    
    private string _language;
    private LangID _languageID;

    public LangID LanguageID
    {
        get { return _languageID; }  
    }
    
    public string Language
    {
        get { return _language; }
        set
        {
            // Only a real change recomputes LanguageID and replaces WordsList, so assigning the
            // same code again keeps a word list that was set separately.
            if (_language != value)
            {
                _language = value;
                // An unsupported code such as "nl" maps to ENG_US, and WordsList then falls back
                // to the build's default English list.
                _languageID = LanguageIdFromStringCode(_language);

                // update the word list depending on the selected language
                WordsList = GetDefaultWordList();
            }
        }
    }

    public Dictionary.WordsListDict WordsList { get; set; }
    
    public bool EnableShareUsage
    {
        get { return _enableShareUsage; }
        set 
        { 
            _enableShareUsage = value;
            // Runs on every assignment, including the ones made while loading, and asks
            // RiverManager to opt the user out of tracking whenever sharing is turned off.
            RiverManager.Instance.UserTrackingOptOut(!value);
        }
    }
    private bool _enableShareUsage = false;
        
	public bool EnableOpponentTurnAnimationOnGameStart { get; set; }
 
    public bool EnableNotifications
    {
        get { return _enableNotifications; }
        set
        {
            _enableNotifications = value;
            // Each assignment calls the static EnablePushNotification method on the native Android
            // activity class through a short-lived AndroidJavaClass, which the using block
            // disposes.
            using (AndroidJavaClass myJO = new AndroidJavaClass("com.ea.scrabble.UnityPlayerNativeActivity"))
            {
                myJO.CallStatic("EnablePushNotification", value);
            }
        }
    }
    
    private bool _enableNotifications = false;

    public StoreTheme StoreTheme
    {
        get { return _storeTheme; }
        set
        {
            this._storeTheme = value;
            // Every theme or tileset assignment makes the theme manager re-read these settings, so
            // LoadSettings triggers that more than once.
            Game.ThemeManager.Instance.UpdateThemeFromGameSettings();
        }
    }

    public StoreTileSet StoreTileset
    {
        get { return _storeTileset; }
        set
        {
            this._storeTileset = value;
            Game.ThemeManager.Instance.UpdateThemeFromGameSettings();
        }
    }

    public void Initialize(InstanceInitializedCallback initializedCallback = null)
    {
        // The finally block reports the instance as initialized even if LoadSettings throws; the
        // exception still propagates after the callback runs.
        try
        {
            LoadSettings();
        }
        finally
        {
            // always report initialization done
            if (initializedCallback != null)
                initializedCallback(this);
        }
    }
    
    /// <summary>
    /// Writes every option except Language, which SaveLanguage handles, into SaveManager. Pass
    /// false to only stage the values for a later flush. Nothing happens when SaveManager has no
    /// instance.
    /// </summary>
    public void SaveSettings(bool save = true)
    {
        SaveManager saveManager = SaveManager.Instance;
        if (saveManager != null)
        {
            saveManager.SetBool("EnableShareUsage", EnableShareUsage);
			saveManager.SetBool("EnableOpponentTurnAnimationOnGameStart", EnableOpponentTurnAnimationOnGameStart);
            saveManager.SetBool("EnableNotifications", EnableNotifications);
            saveManager.SetInt("StoreTheme", (int)StoreTheme);
            saveManager.SetInt("StoreTileSet", (int)StoreTileset);

            bool isTrackingEnabled = NimbleBridge_Tracking.GetComponent().IsEnabled();
            // Tracking is on only when the user allows sharing and has accepted the legal terms;
            // the native component is changed only when its current state differs.
            bool shouldTrack = EnableShareUsage && Singleton<LegalAgreementManager>.Instance.HasAcceptedTerms();
            if (isTrackingEnabled != shouldTrack)
            {
                NimbleBridge_Tracking.GetComponent().SetEnabled(shouldTrack);
            }

            // Stored as its short code, for example Collins as "csw".
            saveManager.SetString ("WordsList", GetStringCodeFromWordsList (WordsList));

            if (save)
                saveManager.Save();
        }
    }

    public void SaveLanguage()
    {
        SaveManager saveManager = SaveManager.Instance;
        if (saveManager != null)
        {
            saveManager.SetString("Language", Language);
            saveManager.Save();
        }
    }

    public void LoadSettings()
    {
        SaveManager saveManager = SaveManager.Instance;
        if (saveManager != null)
        {
            // Builds where Game.DefineConstants.IsCalvirel is true default to the modern theme and
            // tileset; other builds default to classic.
            StoreTheme defaultStoreTheme = StoreTheme.classicStoreTheme;
            StoreTileSet defaultStoreTileset = StoreTileSet.classicStoreTileSet;
            if (Game.DefineConstants.IsCalvirel)
            {
                defaultStoreTheme = StoreTheme.modernStoreTheme;
                defaultStoreTileset = StoreTileSet.modernStoreTileSet;
            }

            // On a first run, with nothing saved, all three flags default to true.
            EnableShareUsage = saveManager.GetBool("EnableShareUsage", true);
            EnableOpponentTurnAnimationOnGameStart = saveManager.GetBool("EnableOpponentTurnAnimationOnGameStart", true);
            EnableNotifications = saveManager.GetBool ("EnableNotifications", true);
            StoreTheme = (StoreTheme)saveManager.GetInt("StoreTheme", (int)defaultStoreTheme);
            StoreTileset = (StoreTileSet)saveManager.GetInt("StoreTileSet", (int)defaultStoreTileset);

            // Language must be set before the word list is read, because its setter overwrites
            // WordsList with the language default, and that default is the fallback when no list
            // was saved. Example: a first run on a French device gives "fr", then FRE_FR, then
            // FWL, which is stored as "fwl".
            Language = saveManager.GetString ("Language", LoadSystemLanguage ());

			string wordList = saveManager.GetString ("WordsList", GetStringCodeFromWordsList(WordsList));
			WordsList = GetWordsListFromCode(wordList);
            
            // Youth protection: force notifications value to false.
            if (Singleton<AgeComplianceManager>.Instance.IsUserUnderage())
            {
                // Underage users get notifications and usage sharing forced off, both in memory
                // and in the save data, overriding whatever was loaded.
                EnableNotifications = false;
                saveManager.SetBool("EnableNotifications", false, true);

                EnableShareUsage = false;
                saveManager.SetBool("EnableShareUsage", false, true);
            }

			// Keep the native plugin in sync with this value regardless!
            bool isTrackingEnabled = NimbleBridge_Tracking.GetComponent().IsEnabled();
            // Applies the same rule as SaveSettings: the sharing flag only takes effect once the
            // legal terms have been accepted.
            if (isTrackingEnabled != EnableShareUsage)
            {
                // Check for the legal agreement, if we have no legal agreement, tracking should be supressed
                if (Singleton<LegalAgreementManager>.Instance.HasAcceptedTerms())
                    NimbleBridge_Tracking.GetComponent().SetEnabled(EnableShareUsage);
                else
                    NimbleBridge_Tracking.GetComponent().SetEnabled(false);
            }
            
            // Stored theme ints are cast without range checks, so the theme manager validates
            // them; any value replaced by a default is saved right away.
            bool toSaveSettings = false;
            if (!Singleton<Game.ThemeManager>.Instance.IsValidTheme(StoreTheme))
            {
                StoreTheme = defaultStoreTheme;
                toSaveSettings = true;
            }
            if (!Singleton<Game.ThemeManager>.Instance.IsValidTileset(StoreTileset))
            {
                StoreTileset = defaultStoreTileset;
                toSaveSettings = true;
            }
            if (toSaveSettings)
            {
                SaveSettings(true);
            }
        }
    }

    /// <summary>
    /// Inverse of GetStringCodeFromWordsList, where "mw" stands for OSPD4. Unknown codes, including
    /// null, log an error when logging is enabled and fall back to TWL.
    /// </summary>
    public Dictionary.WordsListDict GetWordsListFromCode(string wordsListCode)
    {
        Dictionary.WordsListDict wordsList = Dictionary.WordsListDict.wordsListTWL;

		if (wordsListCode == "twl")
			wordsList = Dictionary.WordsListDict.wordsListTWL;
		else if (wordsListCode == "mw")
			wordsList = Dictionary.WordsListDict.wordsListOSPD4;
		else if (wordsListCode == "csw")
			wordsList = Dictionary.WordsListDict.wordsListCollins;
		else if (wordsListCode == "fwl")
			wordsList = Dictionary.WordsListDict.wordsListFWL;
		else if (wordsListCode == "iwl")
			wordsList = Dictionary.WordsListDict.wordsListIWL;
		else if (wordsListCode == "swl")
			wordsList = Dictionary.WordsListDict.wordsListSWL;
		else if (wordsListCode == "gwl")
			wordsList = Dictionary.WordsListDict.wordsListGWL;
		else if (wordsListCode == "pwl")
			wordsList = Dictionary.WordsListDict.wordsListPWL;
		else if (this.IsLogEnabled())
			this.LogError("OptionsManager::GetWordsListFromCode: Invalid words list code!");
		
		return wordsList;
    }

    /// <summary>
    /// An enum value that is not listed logs an error when logging is enabled and yields "twl".
    /// </summary>
    public string GetStringCodeFromWordsList(Dictionary.WordsListDict wordsList)
    {
    	string wordsListString = "twl";

		if (wordsList == Dictionary.WordsListDict.wordsListTWL)
			wordsListString = "twl";
		else if (wordsList == Dictionary.WordsListDict.wordsListOSPD4)
			wordsListString = "mw";
		else if (wordsList == Dictionary.WordsListDict.wordsListCollins)
			wordsListString = "csw";
		else if (wordsList == Dictionary.WordsListDict.wordsListFWL)
			wordsListString = "fwl";
		else if (wordsList == Dictionary.WordsListDict.wordsListSWL)
			wordsListString = "swl";
		else if (wordsList == Dictionary.WordsListDict.wordsListIWL)
			wordsListString = "iwl";
		else if (wordsList == Dictionary.WordsListDict.wordsListGWL)
			wordsListString = "gwl";
		else if (wordsList == Dictionary.WordsListDict.wordsListPWL)
			wordsListString = "pwl";
		else if (this.IsLogEnabled())
			this.LogError("OptionsManager::GetStringCodeFromWordsList: Invalid string words list!");
		
		return wordsListString;
    }

    // expects a 2 letters string code
    private LangID LanguageIdFromStringCode(string language)
    {
        LangID id = LangID.ENG_US;

        if (language == "fr")
        {
            id = LangID.FRE_FR;
        } 
        else if (language == "es")
        {
            id = LangID.SPA_ES;
        }
        else if (language == "it")
        {
            id = LangID.ITA_IT;
        }
        else if (language == "de")
        {
            id = LangID.GER_DE;
        }
        else if (language == "pt")
        {
            id = LangID.POR_BR;
        }
        
        return id;
    }
    
    // convert nimble language codes to scv 2 letters codes
    private string LanguageStringCodeFromNimble(string language)
    {
        string id = "en";

        if (!string.IsNullOrEmpty(language))
        {
            if(language.StartsWith("fr", System.StringComparison.OrdinalIgnoreCase))
            {
                id = "fr";
            }
            else if (language.StartsWith("es", System.StringComparison.OrdinalIgnoreCase))
            {
                id = "es";
            }
            else if (language.StartsWith("it", System.StringComparison.OrdinalIgnoreCase))
            {
                id = "it";
            }
            else if (language.StartsWith("de", System.StringComparison.OrdinalIgnoreCase))
            {
                id = "de";
            }
            else if (language.StartsWith("pt", System.StringComparison.OrdinalIgnoreCase))
            {
                id = "pt";
            }
        }
        
        return id;
    }

    /// <summary>
    /// When the native environment component is missing, the empty string reaches the conversion
    /// and becomes "en".
    /// </summary>
    public string LoadSystemLanguage()
    {
        string language = string.Empty;
        
        NimbleBridge_ApplicationEnvironment nbEnv = NimbleBridge_ApplicationEnvironment.GetComponent();
        if (nbEnv != null)
            language = NimbleBridge_ApplicationEnvironment.GetComponent().GetApplicationLanguageCode();
        
        return LanguageStringCodeFromNimble(language);
    }

    /// <summary>
    /// Languages not listed, English included, get Collins on IsCalvirel builds and OSPD4
    /// otherwise.
    /// </summary>
    Dictionary.WordsListDict GetDefaultWordList()
    {
        Dictionary.WordsListDict wordsList = Game.DefineConstants.IsCalvirel ? Dictionary.WordsListDict.wordsListCollins : Dictionary.WordsListDict.wordsListOSPD4;
        switch(LanguageID)
        {
            case LangID.FRE_FR:
                wordsList = Dictionary.WordsListDict.wordsListFWL;
                break;
            case LangID.GER_DE:
                wordsList = Dictionary.WordsListDict.wordsListGWL;
                break;
            case LangID.ITA_IT:
                wordsList = Dictionary.WordsListDict.wordsListIWL;
                break;
            case LangID.POR_BR:
                wordsList = Dictionary.WordsListDict.wordsListPWL;
                break;
            case LangID.SPA_ES:
                wordsList = Dictionary.WordsListDict.wordsListSWL;
                break;
            default:
                break;
        }
        
        return wordsList;
    }
    private StoreTheme _storeTheme;
    private StoreTileSet _storeTileset;
}
}
