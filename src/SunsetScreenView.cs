/*
 * Modal popup that warns of a sunset date, shown on the priority popup layer through one shared
 * static instance. ConfigureSunset must run before Show: it creates the instance on its first call
 * and stores the type and date, and Show then pushes that instance onto the ViewManager and opens
 * it. In OnCreate the view builds the description from a localized template chosen by brand and
 * type, filled with a date string taken from remote constants or formatted locally. It also
 * changes which help, end-text and download elements appear, and subscribes to safe-area updates.
 * Orientation changes toggle the logo groups, text blocks and close buttons, and the final type
 * hides the close buttons and leaves the back key unhandled.
 */
using cyteria.bellevo.framework;
using System;
using UnityEngine;
using SimpleJSON;
using Game;
using Systems;
using RemoteConstants;

public class SunsetScreenView : ModalView, ILoggable
{
    /// <summary>
    /// _type.ToString() becomes part of a localization key, so renaming a member changes which
    /// string is looked up.
    /// </summary>
    public enum SunsetType
    {
        SUNSET_90DAYS,
        SUNSET_60_30DAYS,
        SUNSET_7DAYS,
        SUNSET_FINAL
    }

    /// <summary>
    /// Brand prefixes added to string IDs, chosen by DefineConstants.IsCalvirel.
    /// </summary>
    const string CALVIREL_STRING = "CALVIREL";
    const string RALRELIA_STRING = "RALRELIA";

    /// <summary>
    /// Created lazily by ConfigureSunset; Show uses it without a null check, so calling Show first
    /// throws.
    /// </summary>
    static SunsetScreenView _instance = null;

    bool _isInitialized;
    SunsetScreenView.SunsetType _type;
    DateTime _sunsetDate;
    private bool _backgroundImageAvailable;

    private string _PrefabName = "Popup/SunsetScreen";

    public override CanvasLayer CanvasLayer
    {
        get { return CanvasLayer.PriorityPopupViewLayer; }
    }

    public override string PrefabName
    {
        get { return _PrefabName; }
    }

    private SunsetScreenHandler Handler
    {
        get { return ViewHandler as SunsetScreenHandler; }
    }

    public static SunsetScreenView Instance
    {
        get { return _instance; }
    }

	/// <summary>
	/// An existing instance only gets its type and date overwritten; text that OnCreate has already
	/// built is not rebuilt here.
	/// </summary>
	public static void ConfigureSunset(SunsetScreenView.SunsetType type, DateTime sunsetDate)
    {
        if (_instance == null) 
        {
            _instance = GlobalContext.Get ().NewInstance<SunsetScreenView>();
		}

        _instance._ConfigureSunsetScreen (type, sunsetDate);
    }

	private void _ConfigureSunsetScreen(SunsetScreenView.SunsetType type, DateTime sunsetDate)
    {
		_type = type;
        _sunsetDate = sunsetDate;
    }

    public static bool Show()
    {
        return _instance._Show();
    }

    /// <summary>
    /// Pushes the view onto the view stack, opens it, then asks the handler to hide onboarding.
    /// Always returns true, so the result never signals failure.
    /// </summary>
    public bool _Show()
    {
        ViewManager.Instance.PushView (this);
        Open();
        Handler.HideAnyOnboarding (true);
        return true;
    }

    /// <summary>
    /// For SUNSET_FINAL it returns false, so the key is not reported as handled here, which matches
    /// the hidden close buttons; every other type closes the popup as if the negative button were
    /// pressed.
    /// </summary>
    public override bool OnBackKey()
    {
        if (_type == SunsetScreenView.SunsetType.SUNSET_FINAL)
        {
            return false;
        }
        else
        {
            Handler.OnNegativeButtonPressed();
            return true;
        }
    }

    public override void OnCreate()
    {
        base.OnCreate();
        // The message is built here from whatever _type and _sunsetDate hold at this point.
        SetupSunsetMessage ();

        // Subscribing first and then updating once applies the current insets and any later
        // changes; OnDestroy removes the same listener.
        Singleton<SafeArea>.Instance.SafeAreaUpdated.AddListener(UpdateSafeArea);
        UpdateSafeArea();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        Singleton<SafeArea>.Instance.SafeAreaUpdated.RemoveListener(UpdateSafeArea);
    }

    public override void OnOrientationChanged()
    {
        ResetFrame();
    }

    protected void UpdateSafeArea()
    {
        var hasSafeAreaChanges = Singleton<DisplayManager>.Instance.IsPortrait;
        SafeAreaInsets safeAreaInsets = Singleton<SafeArea>.Instance.SafeAreaInsets;

        // With insets, the container's right and top edges move in from the parent's offsetMax,
        // and its left and bottom edges are set to the insets. For example, parent offsetMax (0,0)
        // with right 10 and top 44 gives offsetMax (-10,-44). Without insets nothing is changed,
        // so earlier offsets stay.
        if (safeAreaInsets.HasInsets)
        {
            RectTransform parent = Handler.Container.parent as RectTransform;

            Handler.Container.offsetMax = new Vector2(parent.offsetMax.x - safeAreaInsets.RightInset, parent.offsetMax.y - safeAreaInsets.TopInset);
            Handler.Container.offsetMin = new Vector2(safeAreaInsets.LeftInset, safeAreaInsets.BottomInset);
        }
    }

    protected void ResetFrame()
    {
        // The OnOrientationChanged override calls only ResetFrame, so the base orientation
        // handling has to run from here.
        base.OnOrientationChanged();

        bool isLandscape = Singleton<DisplayManager>.Instance.IsLandscape;
        bool isPortrait = Singleton<DisplayManager>.Instance.IsPortrait;

        // The brand flag picks the Calvirel or Ralrelia group and the orientation picks its
        // landscape or portrait variant; if the display reports neither orientation, every logo
        // group is hidden.
        bool isActive = isLandscape && !DefineConstants.IsCalvirel;
        Handler.RalreliaScabbleLogoLandscape.gameObject.SetActive (isActive);
        Handler.RalreliaEALogoLandscape.gameObject.SetActive (isActive);
		Handler.RalreliaLogoLandscape.gameObject.SetActive (isActive);

        isActive = isPortrait && !DefineConstants.IsCalvirel;
		Handler.RalreliaScabbleLogoPortrait.gameObject.SetActive (isActive);
		Handler.RalreliaEALogoPortrait.gameObject.SetActive (isActive);
		Handler.RalreliaLogoPortrait.gameObject.SetActive (isActive);

        isActive = isLandscape && DefineConstants.IsCalvirel;
		Handler.CalvirelScabbleLogoLandscape.gameObject.SetActive (isActive);
		Handler.CalvirelEALogoLandscape.gameObject.SetActive (isActive);
		Handler.CalvirelLogoLandscape.gameObject.SetActive (isActive);

        isActive = isPortrait && DefineConstants.IsCalvirel;
		Handler.CalvirelScabbleLogoPortrait.gameObject.SetActive (isActive);
		Handler.CalvirelEALogoPortrait.gameObject.SetActive (isActive);
		Handler.CalvirelLogoPortrait.gameObject.SetActive (isActive);

        Handler.SunsetLandscapeText.gameObject.SetActive(isLandscape);
        Handler.SunsetPortraitText.gameObject.SetActive(isPortrait);
        
        // A close button shows only for the current orientation and never for SUNSET_FINAL.
        Handler.CloseButtonPortrait.SetActive (isPortrait && _type != SunsetScreenView.SunsetType.SUNSET_FINAL);
        Handler.CloseButtonLandscape.SetActive (isLandscape && _type != SunsetScreenView.SunsetType.SUNSET_FINAL);
    }

    private string GetSunsetDateStrFromRemote(LangID langID)
    {
        string remoteDate = null;
        try{
            // Indices 0 to 5 map to ENG_US, FRE_FR, ITA_IT, GER_DE, SPA_ES and POR_BR in that
            // order; any other language leaves remoteDate null.
            switch(langID){
                case LangID.ENG_US:
                remoteDate = Singleton<RemoteConstantsManager>.Instance.SunsetDateLocStrings[0];
                break;
                case LangID.FRE_FR:
                remoteDate = Singleton<RemoteConstantsManager>.Instance.SunsetDateLocStrings[1];
                break;
                case LangID.ITA_IT:
                remoteDate = Singleton<RemoteConstantsManager>.Instance.SunsetDateLocStrings[2];
                break;
                case LangID.GER_DE:
                remoteDate = Singleton<RemoteConstantsManager>.Instance.SunsetDateLocStrings[3];
                break;
                case LangID.SPA_ES:
                remoteDate = Singleton<RemoteConstantsManager>.Instance.SunsetDateLocStrings[4];
                break;
                case LangID.POR_BR:
                remoteDate = Singleton<RemoteConstantsManager>.Instance.SunsetDateLocStrings[5];
                break;
            }
        } catch (Exception){}
        // A null or empty remote value falls back to formatting _sunsetDate with the per-language
        // pattern and a culture created from the GameSettings language name.
        if(String.IsNullOrEmpty(remoteDate)){
            var sunsetCulture = System.Globalization.CultureInfo.CreateSpecificCulture(Singleton<GameSettings>.Instance.Language);
            string formatStr = GetDateTimePattern(langID);
			remoteDate = _sunsetDate.ToString(formatStr, sunsetCulture);
        }
        return remoteDate;
    }

	void SetupSunsetMessage()
    {
		string companyStr = DefineConstants.IsCalvirel ? CALVIREL_STRING : RALRELIA_STRING;

		// Each call prepends the brand again, so this must run only once per handler, or the IDs
		// would carry stacked prefixes.
		Handler.EAHelpTextLandscape.stringID = companyStr + "_" + Handler.EAHelpTextLandscape.stringID;
		Handler.EAHelpTextPortrait.stringID = companyStr + "_" + Handler.EAHelpTextPortrait.stringID;
		Handler.ScrabbleGoTextLandscape.stringID = companyStr + "_" + Handler.ScrabbleGoTextLandscape.stringID;
		Handler.ScrabbleGoTextPortrait.stringID = companyStr + "_" + Handler.ScrabbleGoTextPortrait.stringID;

		// The key is brand, then type name, then the portrait description ID, e.g.
		// "RALRELIA_SUNSET_7DAYS_" plus that ID. Both orientations share the result.
		string sunsetDateStrID = companyStr + "_" + _type.ToString () + "_" + Handler.DescriptionTextPortrait.stringID;

		string sunsetDateStr = StringManager.Instance.Localize (sunsetDateStrID);
        LangID langId = Singleton<GameSettings>.Instance.LanguageID;
        string formattedSunsetDate = GetSunsetDateStrFromRemote (langId);
        // The localized template needs a {0} slot for the date; string.Format throws a
        // FormatException if the template refers to a higher index.
        sunsetDateStr = string.Format (sunsetDateStr, formattedSunsetDate);
        Handler.DescriptionTextPortrait.text = sunsetDateStr;
        Handler.DescriptionTextLandscape.text = sunsetDateStr;
		// The 7-day type swaps in a fixed end-text ID and hides the help rows. The final type
		// hides help, end text and store rows and shows the download objects. Other types keep the
		// prefab's defaults.
		if (_type == SunsetScreenView.SunsetType.SUNSET_7DAYS) {
			Handler.EndTextLandscape.stringID = "SUNSET_7DAYS_END_TEXT_STRID";
			Handler.EndTextPortait.stringID = "SUNSET_7DAYS_END_TEXT_STRID";
			Handler.EAHelpTextLandscape.transform.parent.gameObject.SetActive (false);
			Handler.EAHelpTextPortrait.transform.parent.gameObject.SetActive (false);
		}
		else if (_type == SunsetScreenView.SunsetType.SUNSET_FINAL) 
        {
			Handler.EAHelpTextLandscape.transform.parent.gameObject.SetActive (false);
			Handler.EAHelpTextPortrait.transform.parent.gameObject.SetActive (false);
            Handler.EndTextLandscape.gameObject.SetActive(false);
            Handler.EndTextPortait.gameObject.SetActive(false);
			Handler.ScrabbleGoTextPortrait.transform.parent.gameObject.SetActive (false);
			Handler.ScrabbleGoTextLandscape.transform.parent.gameObject.SetActive (false);
            Handler.DownloadLandscape.SetActive (true);
            Handler.DownloadPortrait.SetActive (true);
        }
    }

    /// <summary>
    /// Only ENG_US depends on brand: IsRalrelia gives month first, otherwise day first. Quoted ' de
    /// ' parts are literal text, and languages not listed use day, full month and year.
    /// </summary>
    private string GetDateTimePattern(LangID langID) {
        string datePattern;
        switch(langID){
            case LangID.ENG_US:
            datePattern = DefineConstants.IsRalrelia ? "MMMM dd, yyyy" : "d MMMM yyyy";
            break;
            case LangID.FRE_FR:
            datePattern = "dd MMMM yyyy";
            break;
            case LangID.GER_DE:
            datePattern = "d. MMMM yyyy";
            break;
            case LangID.ITA_IT:
            datePattern = "dd MMMM yyyy";
            break;
            case LangID.POR_BR:
            datePattern = "d' de 'MMMM' de 'yyyy";
            break;
            case LangID.SPA_ES:
            datePattern = "dd' de 'MMMM' de 'yyyy";
            break;
            default:
            datePattern = "dd MMMM yyyy";
            break;
        }
        return datePattern;
    }
    
    private void UpdateContainerSize(float scale)
    {
    }
}
