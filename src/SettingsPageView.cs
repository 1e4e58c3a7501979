/*
 * Settings page that fills the sound slider, share switch, language label and the Facebook and
 * Origin connect buttons from current state, and writes user changes back. Pressing a connect
 * button disables it, arms a 15-second waiting handler and starts a login or logout. A login,
 * failure or logout signal, or the handler's timeout, then redraws that button, which clears the
 * handler and re-enables it. Settings are saved when the page is destroyed.
 */
using System.Collections.Generic;
using DG.Tweening;
using cyteria.bellevo.framework;
using Game;
using Network;
using strange.extensions.signal.impl;
using Systems;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class SettingsPageView : ModalView, ILoggable
{
	[Inject]
	public INimbleManager NimbleManager { get; set; }
	[Inject]
	public IAudioPlayer AudioPlayer { get; set; }

	private ILifeCycle _lifeCycle;
	private StringManager _stringManager;
	/// <summary>
	/// Holds at most one active waiting handler per authenticator, with null meaning none. Both
	/// keys are seeded in OnCreate because ClearWaitingHandler reads through the indexer, which
	/// throws for a missing key.
	/// </summary>
	private Dictionary<Authenticator, WaitingStateHandler> _waitingHandlers = new Dictionary<Authenticator, WaitingStateHandler>();
	/// <summary>
	/// Posted by a waiting handler's callback with its authenticator, so a timeout goes through the
	/// same button refresh as a real login result.
	/// </summary>
	private Signal<Authenticator> _timerOutSignal = new Signal<Authenticator>();

	public override string PrefabName
	{
		get
		{
			return "MainMenu/SettingsPage";
		}
	}

	public override string ParentName
	{
		get
		{
			return UIUtils.GetPopupContainerPath(false);
		}
	}

	public SettingsDlgHandler Handler
	{
		get
		{
			return ViewHandler as SettingsDlgHandler;
		}
	}

	public override void OnCreate()
	{
		_lifeCycle = GlobalContext.Get().GetInstance<ILifeCycle>();
		_stringManager = StringManager.Instance;

		// Seeding must come before UpdateFBButton and UpdateOriginButton below, since both call
		// ClearWaitingHandler.
		_waitingHandlers[Authenticator.FACEBOOK] = null;
		_waitingHandlers[Authenticator.ORIGIN] = null;
		Singleton<GameSignals>.Instance.MayhemLoginCompleted.AddListener(OnLoginLogout);
		Singleton<GameSignals>.Instance.MayhemLoginFailed.AddListener(OnLoginLogout);
		Singleton<GameSignals>.Instance.MayhemLogoutCompleted.AddListener(OnLoginLogout);
		Singleton<GameSignals>.Instance.LanguageSelected.AddListener(OnLanguageSelected);

		_timerOutSignal.AddListener(OnTimerOut);
		UpdateFBButton();
		UpdateOriginButton();

		UpdateLanguageSelectButton(Singleton<GameSettings>.Instance.LanguageID);
		Handler.EffectsSlider.value = AudioPlayer.GetSFXVolume();
		// The switch holds 1 for enabled and 0 for disabled; OnShareSwitchChanged turns it back
		// into a bool with a 0.5 threshold.
		Handler.ShareSwitch.value = Singleton<GameSettings>.Instance.EnableShareUsage ? 1 : 0;

		base.OnCreate();
	}

	public override void OnDestroy()
	{
		Singleton<GameSignals>.Instance.MayhemLoginCompleted.RemoveListener(OnLoginLogout);
		Singleton<GameSignals>.Instance.MayhemLoginFailed.RemoveListener(OnLoginLogout);
		Singleton<GameSignals>.Instance.MayhemLogoutCompleted.RemoveListener(OnLoginLogout);
		Singleton<GameSignals>.Instance.LanguageSelected.RemoveListener(OnLanguageSelected);
		// Pending handlers are stopped and taken out of the life cycle so no timer keeps running
		// after the page is gone.
		_timerOutSignal.RemoveListener(OnTimerOut);
		ClearWaitingHandler(Authenticator.FACEBOOK);
		ClearWaitingHandler(Authenticator.ORIGIN);

		Singleton<GameSettings>.Instance.SaveSettings(true);

		base.OnDestroy();
	}

	/// <summary>
	/// The error code is not read: success, failure and logout all just redraw the matching button
	/// from the client's current login state, and other authenticators are ignored.
	/// </summary>
	private void OnLoginLogout(Authenticator authenticator, MayhemLoginErrorCode errorCode)
	{
		switch (authenticator)
		{
			case(Authenticator.FACEBOOK):
				UpdateFBButton();
				break;
			case(Authenticator.ORIGIN):
				UpdateOriginButton();
				break;
			default:
				break;
		}
	}
	
	/// <summary>
	/// Handles an expired wait like a result with no error, so a button left disabled without any
	/// response is refreshed and re-enabled.
	/// </summary>
	private void OnTimerOut(Authenticator authenticator)
	{
		OnLoginLogout(authenticator, MayhemLoginErrorCode.ErrorNone);
	}

	private void OnLanguageSelected(LangID langId)
	{
		UpdateLanguageSelectButton(langId);
	}

	/// <summary>
	/// Cancels any pending wait and re-enables the button before reading login state, so each
	/// refresh ends the disabled period started by OnOriginConnectPressed. Label and sprite change
	/// only when both child components are found.
	/// </summary>
	private void UpdateOriginButton()
	{
		ClearWaitingHandler(Authenticator.ORIGIN);
		Handler.OriginButton.interactable = true;
		Image originImage = Handler.OriginButton.transform.Find("Image").GetComponent<Image>();
		LocalizableText labelText = Handler.OriginButton.transform.Find("Text").GetComponent<LocalizableText>();
		bool originState = Singleton<Network.NetworkClient>.Instance.MayhemSocialClientManager.IsOriginLoggedIn;
		if (originImage != null && labelText != null)
		{
			labelText.stringID = originState ? "OPTNSPP_TXT_FBLGGOUT_OK_STRID" : "DFLT_BTN_LGGDOUTORGN_OK_STRID";
			originImage.sprite = originState ? Handler.ConnectedOnSprite : Handler.ConnectedOffSprite;
		}
	}

	/// <summary>
	/// Facebook counterpart of UpdateOriginButton, with the same order of clearing, re-enabling and
	/// redrawing.
	/// </summary>
	private void UpdateFBButton()
	{
		ClearWaitingHandler(Authenticator.FACEBOOK);
		Handler.FBButton.interactable = true;
		Image fbImage = Handler.FBButton.transform.Find("Image").GetComponent<Image>();
		LocalizableText labelText = Handler.FBButton.transform.Find("Text").GetComponent<LocalizableText>();
		bool fbState = Singleton<Network.NetworkClient>.Instance.MayhemSocialClientManager.IsFacebookLoggedIn;
		if (fbImage != null && labelText != null)
		{
			labelText.stringID = fbState ? "OPTNSPP_TXT_FBLGGOUT_OK_STRID" : "DFLT_BTN_LGGDOUTFB_OK_STRID";
			fbImage.sprite = fbState ? Handler.ConnectedOnSprite : Handler.ConnectedOffSprite;
		}
	}

	/// <summary>
	/// A language without a case leaves the label as it was.
	/// </summary>
	private void UpdateLanguageSelectButton(LangID langID)
	{
		LocalizableText labelText = Handler.LanguageSelectButton.transform.Find("Text").GetComponent<LocalizableText>();
		switch (langID)
		{
			case LangID.ENG_US: labelText.stringID = "OPTNS_BTN_MNLNGG_ENG_STRID"; break;
			case LangID.FRE_FR: labelText.stringID = "OPTNS_BTN_MNLNGG_FR_STRID"; break;
			case LangID.SPA_ES: labelText.stringID = "OPTNS_BTN_MNLNGG_SPNSH_STRID"; break;
			case LangID.ITA_IT: labelText.stringID = "OPTNS_BTN_MNLNGG_ITLN_STRID"; break;
			case LangID.GER_DE: labelText.stringID = "OPTNS_BTN_MNLNGG_GRMN_STRID"; break;
			case LangID.POR_BR: labelText.stringID = "OPTNS_BTN_MNLNGG_POR_STRID"; break;
		}
	}

	/// <summary>
	/// WAITING_TIME is in milliseconds, 15 * 1000 = 15000. The lambda captures the authenticator so
	/// the timeout signal names which button to refresh. This overwrites the slot without stopping
	/// the old handler, so callers clear it first.
	/// </summary>
	private void CreateWaitingHandler(Authenticator authenticator)
	{
		const int WAITING_TIME = 15 * 1000; // 15 seconds
		_waitingHandlers[authenticator] = new WaitingStateHandler(WAITING_TIME, null, () => { _timerOutSignal.Post(authenticator); });
		_lifeCycle.AddListener(_waitingHandlers[authenticator]);
	}
	
	/// <summary>
	/// Stops and unregisters only a non-null entry, then always leaves the slot null, so it also
	/// works when nothing is pending.
	/// </summary>
	private void ClearWaitingHandler(Authenticator authenticator)
	{
		if (_waitingHandlers[authenticator] != null)
		{
			_waitingHandlers[authenticator].StopTimer();
			_lifeCycle.RemoveListener(_waitingHandlers[authenticator]);
		}
		_waitingHandlers[authenticator] = null;
	}
	#region handler callbacks
	/// <summary>
	/// One slider drives both music and effects volume. The value is clamped to 0..1, so 1.3
	/// becomes 1 and -0.2 becomes 0.
	/// </summary>
	public void OnEffectsChanged(float value)
	{
		value = Mathf.Clamp01(value);
		AudioPlayer.SetMusicVolume(value);
		AudioPlayer.SetSFXVolume(value);
	}

	public void OnShareSwitchChanged(float value)
	{
		// 1 gives true and 0 gives false; the value is persisted by SaveSettings in OnDestroy.
		Singleton<GameSettings>.Instance.EnableShareUsage = value > 0.5f;
	}

	/// <summary>
	/// The button stays disabled until a login signal or the 15-second timeout redraws it. Current
	/// login state picks the action: logged in means logout, otherwise login.
	/// </summary>
	public void OnFBConnectPressed()
	{
		Handler.FBButton.interactable = false;
		ClearWaitingHandler(Authenticator.FACEBOOK);
		CreateWaitingHandler(Authenticator.FACEBOOK);

		if (Singleton<NetworkClient>.Instance.MayhemSocialClientManager.IsFacebookLoggedIn)
		{
			NimbleManager.Logout(Authenticator.FACEBOOK);
		}
		else
		{
			NimbleManager.Login(Authenticator.FACEBOOK, null, null);
		}
    }

	public void OnOriginConnectPressed()
	{
		Handler.OriginButton.interactable = false;
		ClearWaitingHandler(Authenticator.ORIGIN);
		CreateWaitingHandler(Authenticator.ORIGIN);

		if (Singleton<NetworkClient>.Instance.MayhemSocialClientManager.IsOriginLoggedIn)
		{
			NimbleManager.Logout(Authenticator.ORIGIN);
		}
		else
		{
			// Origin login opens a separate dialog instead of a direct call; the button stays
			// disabled until a login signal or the timeout redraws it.
			OriginLoginDlgView.Create();
		}
	}

	public void OnHelpPressed()
	{
		Singleton<UISignals>.Instance.HelpWindow.Post();
	}

	public void OnStorePressed()
	{
		Singleton<UISignals>.Instance.MTXStoreWindow.Post(false);
		RiverManager.Instance.IgeStoreVisit("SettingsPageView");
	}

	public void OnAboutPressed()
	{
		Singleton<UISignals>.Instance.AboutWindow.Post();
	}

	public void OnMenuLanguagePressed()
	{
		PopupView.ShowPopup<LanguageSelectPopupView>(this);
	}

	public void OnCreditsPressed()
	{
		string title =_stringManager.Localize("CRDTS_TXT_TTL_STRID");
		// Three localized paragraphs joined with a blank line between each, giving "A\n\nB\n\nC".
		string message = string.Format("{0}\n\n{1}\n\n{2}", _stringManager.Localize("CRDTS_TXT_MSG_STRID"), _stringManager.Localize("CRDTS_TXT_MSG2_STRID"), _stringManager.Localize("CRDTS_TXT_MSG3_STRID"));
		string okText = "OK";
		PopupDlgView.Create(title, message, okText, true, TextAnchor.MiddleCenter, false, false);
	}

	public void OnShareSwitchInfoPressed()
	{
		string title = _stringManager.Localize("OPTNS_LBL_SHRUSG_STRID");
		string message = _stringManager.Localize("ABT_TXT_SHRUSE_MSG_STRID");
		string okText = "OK";
		PopupDlgView.Create(title, message, okText, true, TextAnchor.MiddleCenter, false, false);
	}
	#endregion
}
