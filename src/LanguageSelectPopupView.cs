/*
 * Popup listing six interface languages. OnCreate sets the English flag and marks the current
 * language. OnButton maps the pressed button to a language code. If that code differs from the
 * current one, it saves it, reloads strings, posts LanguageSelected, refreshes the marks, closes
 * and sends a tracking event. OnDestroy saves the language again.
 */
using cyteria.bellevo.framework;
using Game;
using Systems;

public class LanguageSelectPopupView : ResizablePopupView 
{
    public enum Button 
    {
        English,
        French,
        Spanish,
        Italian,
        German,
        Portugal
    }
    
    public override string PrefabName
    {
        get { return "Popup/LanguageSelectPopup"; }
    }

    public LanguageSelectPopupHandler Handler { get { return ViewHandler as LanguageSelectPopupHandler; } }

    public override void OnCreate()
    {
        Handler.EnglishFlag.sprite = CountryFlagConfig.GetCountryFlag(LangID.ENG_US);
        UpdateButtons();
        base.OnCreate();
    }

    public override void OnDestroy()
    {
        Singleton<GameSettings>.Instance.SaveLanguage();
        base.OnDestroy();
    }

    /// <summary>
    /// Example: pressing French while the setting is "en" stores "fr" and reloads strings. Pressing
    /// the current language, or a value with no case, returns with no sound and no close.
    /// </summary>
    public void OnButton(Button button)
    {
        string language = string.Empty;

        switch (button)
        {
            case Button.English:
                language = "en";
                break;

            case Button.French:
                language = "fr";
                break;

            case Button.Spanish:
                language = "es";
                break;

            case Button.Italian:
                language = "it";
                break;

            case Button.German:
                language = "de";
                break;

            case Button.Portugal:
                language = "pt";
                break;

            default: 
                break;
        }

        if (string.IsNullOrEmpty(language) || language == Singleton<GameSettings>.Instance.Language)
            return;

        Singleton<Audio.AudioSignals>.Instance.ButtonYes.Send();
        Singleton<GameSettings>.Instance.Language = language;
        Singleton<GameSettings>.Instance.SaveLanguage();
        // LanguageID is read after Language has been assigned, so the strings load for the new
        // choice.
        StringManager.Instance.LoadLanguage(Singleton<GameSettings>.Instance.LanguageID);
        Singleton<GameSignals>.Instance.LanguageSelected.Post(Singleton<GameSettings>.Instance.LanguageID);
        UpdateButtons();
        Handler.Close();
        RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_OPTIONS_LANGUAGE_INFO, language);
    }

    /// <summary>
    /// Each mark is active only when LanguageID equals its LangID; the Portugal mark matches
    /// POR_BR.
    /// </summary>
    private void UpdateButtons()
    {
        LangID languageId = Singleton<GameSettings>.Instance.LanguageID;
        Handler.EnglishMark.gameObject.SetActive(languageId == LangID.ENG_US);
        Handler.FrenchMark.gameObject.SetActive(languageId == LangID.FRE_FR);
        Handler.SpanishMark.gameObject.SetActive(languageId == LangID.SPA_ES);
        Handler.ItalianMark.gameObject.SetActive(languageId == LangID.ITA_IT);
        Handler.GermanMark.gameObject.SetActive(languageId == LangID.GER_DE);
        Handler.PortugalMark.gameObject.SetActive(languageId == LangID.POR_BR);
    }
}
