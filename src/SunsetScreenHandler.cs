/*
 * View handler for the sunset popup. It holds inspector-set references to the logo, text,
 * container, close and download objects that SunsetScreenView turns on and off by brand,
 * orientation and sunset type, and it answers the popup's buttons. Opening plays a sound. Closing,
 * whether from the close button, the negative button or the back key, goes through one method that
 * hides onboarding, disables the customized interstitial manager and then closes the view. The
 * remaining buttons open fixed external pages.
 */
using UnityEngine;
using cyteria.bellevo.framework;
using System;

public class SunsetScreenHandler : BaseViewHandler
{
	public RectTransform RalreliaScabbleLogoLandscape;
	public RectTransform RalreliaEALogoLandscape;
    public RectTransform RalreliaLogoLandscape;
	public RectTransform RalreliaScabbleLogoPortrait;
	public RectTransform RalreliaEALogoPortrait;
    public RectTransform RalreliaLogoPortrait;
	public RectTransform CalvirelScabbleLogoLandscape;
	public RectTransform CalvirelEALogoLandscape;
    public RectTransform CalvirelLogoLandscape;
	public RectTransform CalvirelScabbleLogoPortrait;
	public RectTransform CalvirelEALogoPortrait;
    public RectTransform CalvirelLogoPortrait;
    public RectTransform SunsetPortraitText;
    public RectTransform SunsetLandscapeText;
    public RectTransform Container;
    public RectTransform CloseButton;
	public LocalizableText DescriptionTextPortrait;
	public LocalizableText EAHelpTextPortrait;
	public LocalizableText ScrabbleGoTextPortrait;
    public LocalizableText EndTextPortait;
	public LocalizableText DescriptionTextLandscape;
	public LocalizableText EAHelpTextLandscape;
	public LocalizableText ScrabbleGoTextLandscape;
    public LocalizableText EndTextLandscape;
    public GameObject DownloadPortrait;
    public GameObject DownloadLandscape;
    public GameObject CloseButtonLandscape;
    public GameObject CloseButtonPortrait;
    public Action PrefabOpen = null;

    public override void Open()
    {
        base.Open ();
        // Runs after base.Open, so the sound plays once the view's own open handling has run.
        PlaySound("score_reward_letter_sound");
    }

    public void OnCloseButton()
    {
        // Passes false, the opposite of the true that SunsetScreenView._Show passes when the popup
        // is pushed.
        HideAnyOnboarding (false);
        // The interstitial manager is disabled before base.Close; the close button, the negative
        // button and the back key all reach this line.
        Singleton<Game.CustomizedInterstitialManager>.Instance.CleanupAndDisable();
        base.Close();
    }

	public void OnNegativeButtonPressed()
	{
        // SunsetScreenView.OnBackKey also calls this for every type except the final one, so back
        // acts exactly like the close button.
        OnCloseButton();
	}

    public override void OnShow()
    {
        base.OnShow();
    }

    public void HideAnyOnboarding(bool hide)
    {
    }

    public void ShowMoreInfo()
    {
        // Each link method passes one fixed address to SystemUtils.openURL and reads or changes no
        // state of the view.
        Utils.SystemUtils.openURL ("https://www.boardwords.example");
    }

    public void ShowEAHelp()
    {
        Utils.SystemUtils.openURL ("https://help.boardwords.example/en/scrabble/scrabble/");
    }

    public void ShowScrabbleGo()
    {
        Utils.SystemUtils.openURL ("https://play.google.com/store/apps/details?id=com.pieyel.scrabble");
    }
}
