using System;
using cyteria.bellevo.framework;
using Game;
using strange.extensions.signal.impl;
using UnityEngine;

namespace Ads
{
	/// <summary>
	/// The advertisement manager: owns the full-screen ad managers (interstitial and IMA video),
	/// tracks whether one of them holds a loaded ad, and shows it when a turn ends. Ads stay off
	/// while a purchase runs, after an upgrade from the paid build and until an ad-removal award
	/// expires.
	/// </summary>
	public class AdManager : Singleton<AdManager>, IAdvertismentManager, IInitializable, ILoggable
	{
		private GoogleAdsInterstitialManager _interstitialManager;
		private GoogleIMAManager _imaManager;

		private bool _interstitialLoaded;
		private bool _imaLoaded;

		private bool _temporaryDisabled;
		private bool _wasUpgradedFromPaid;
		private DateTime _disabledByAwardUntil = DateTime.MinValue;

		private static GoogleAdsUtils.BannerPosition _bannerPosition = GoogleAdsUtils.BannerPosition.PortraitBottom;

		/// <summary>
		/// True while the interstitial or the IMA manager holds a loaded ad.
		/// </summary>
		public bool IsLoaded
		{
			get { return _interstitialLoaded || _imaLoaded; }
		}

		/// <summary>
		/// Where the banner placeholder of the current screen wants the banner.
		/// </summary>
		public static GoogleAdsUtils.BannerPosition BannerPosition
		{
			get { return _bannerPosition; }
		}

		/// <summary>
		/// Called by the parent window when its banner placeholder moves.
		/// </summary>
		public static void CurrentPlaceholderPositionChanged(GoogleAdsUtils.BannerPosition position)
		{
			_bannerPosition = position;
		}

		private bool AdsAllowed
		{
			get
			{
				return DefineConstants.IsFree && !_temporaryDisabled && !_wasUpgradedFromPaid && DateTime.Now >= _disabledByAwardUntil;
			}
		}

		#region IInitializable

		public void Initialize(InstanceInitializedCallback initializedCallback = null)
		{
			AdSignals adSignals = Singleton<AdSignals>.Instance;
			adSignals.InterstitialLoaded.AddListener(OnInterstitialLoaded);
			adSignals.InterstitialClosed.AddListener(OnInterstitialGone);
			adSignals.InterstitialFailedToLoad.AddListener(OnInterstitialFailedToLoad);
			adSignals.ImaLoaded.AddListener(OnImaLoaded);
			adSignals.ImaOpened.AddListener(OnImaGone);
			adSignals.ImaFailed.AddListener(OnImaFailed);
			adSignals.TemporaryDisableAds.AddListener(OnTemporaryDisableAds);
			adSignals.WasUpgradedFromPaid.AddListener(OnWasUpgradedFromPaid);
			adSignals.AdsDisabledByAward.AddListener(OnAdsDisabledByAward);

			GameSignals gameSignals = Singleton<GameSignals>.Instance;
			gameSignals.NewRemoteConstants.AddListener(LoadSettings);
			gameSignals.TurnEnd.AddListener(OnTurnEnd);

			// Settings that came before this manager started are not posted again.
			if (AdConstantsSelector.AreRequiredConstantsLoaded)
			{
				LoadSettings();
			}

			if (initializedCallback != null)
			{
				initializedCallback(this);
			}
		}

		#endregion

		#region IAdvertismentManager

		public Signal<string> BannerFailedToLoad { get { return Singleton<AdSignals>.Instance.BannerFailedToLoad; } }
		public Signal BannerClosed { get { return Singleton<AdSignals>.Instance.BannerClosed; } }
		public Signal BannerClosing { get { return Singleton<AdSignals>.Instance.BannerClosing; } }
		public Signal BannerLeftApplication { get { return Singleton<AdSignals>.Instance.BannerLeftApplication; } }
		public Signal BannerLoaded { get { return Singleton<AdSignals>.Instance.BannerLoaded; } }
		public Signal BannerOpened { get { return Singleton<AdSignals>.Instance.BannerOpened; } }

		public Signal<string> InterstitialFailedToLoad { get { return Singleton<AdSignals>.Instance.InterstitialFailedToLoad; } }
		public Signal InterstitialClosed { get { return Singleton<AdSignals>.Instance.InterstitialClosed; } }
		public Signal InterstitialClosing { get { return Singleton<AdSignals>.Instance.InterstitialClosing; } }
		public Signal InterstitialLeftApplication { get { return Singleton<AdSignals>.Instance.InterstitialLeftApplication; } }
		public Signal InterstitialLoaded { get { return Singleton<AdSignals>.Instance.InterstitialLoaded; } }
		public Signal InterstitialOpened { get { return Singleton<AdSignals>.Instance.InterstitialOpened; } }

		/// <summary>
		/// Creates the ad managers from the remote ad settings, or reloads them with new unit ids.
		/// Nothing is loaded while the settings are missing or ads are switched off remotely.
		/// </summary>
		public void LoadSettings()
		{
			if (!AdConstantsSelector.AreRequiredConstantsLoaded)
			{
				return;
			}

			IAdConstants constants = AdConstantsSelector.AdConstants;
			if (!constants.AdsEnabled)
			{
				this.Log("Ads are disabled by remote constants", LoggingCategory.Ads);
				return;
			}

			if (_interstitialManager == null)
			{
				_interstitialManager = new GoogleAdsInterstitialManager(constants.AdsInterstitialUnitId, constants.AdsDelayOnError);
			}
			else
			{
				_interstitialManager.ReloadInterstitial(constants.AdsInterstitialUnitId);
			}

			if (constants.AdsImaEnabled)
			{
				if (_imaManager == null)
				{
					_imaManager = new GoogleIMAManager(constants.AdsImaTag, constants.AdsDelayOnError);
				}
				else
				{
					_imaManager.ReloadIma(constants.AdsImaTag);
				}
			}
		}

		/// <summary>
		/// Banners have no ad view of their own in this build; the parent window keeps their
		/// placeholders.
		/// </summary>
		public void LoadBanner()
		{
		}

		public void ShowBanner()
		{
		}

		public void HideBanner()
		{
		}

		public void LoadInterstitial()
		{
			if (_interstitialManager != null)
			{
				_interstitialManager.ReloadInterstitial();
			}
		}

		public void ShowInterstitial()
		{
			if (AdsAllowed && _interstitialManager != null)
			{
				_interstitialManager.ShowInterstitial();
			}
		}

		public void ShowIMA()
		{
			if (AdsAllowed && _imaManager != null)
			{
				_imaManager.ShowIma(AdConstantsSelector.AdConstants.AdsInterstitialSecondsBeforeSkip);
			}
		}

		public void Destroy()
		{
			AdSignals adSignals = Singleton<AdSignals>.Instance;
			adSignals.InterstitialLoaded.RemoveListener(OnInterstitialLoaded);
			adSignals.InterstitialClosed.RemoveListener(OnInterstitialGone);
			adSignals.InterstitialFailedToLoad.RemoveListener(OnInterstitialFailedToLoad);
			adSignals.ImaLoaded.RemoveListener(OnImaLoaded);
			adSignals.ImaOpened.RemoveListener(OnImaGone);
			adSignals.ImaFailed.RemoveListener(OnImaFailed);
			adSignals.TemporaryDisableAds.RemoveListener(OnTemporaryDisableAds);
			adSignals.WasUpgradedFromPaid.RemoveListener(OnWasUpgradedFromPaid);
			adSignals.AdsDisabledByAward.RemoveListener(OnAdsDisabledByAward);

			GameSignals gameSignals = Singleton<GameSignals>.Instance;
			gameSignals.NewRemoteConstants.RemoveListener(LoadSettings);
			gameSignals.TurnEnd.RemoveListener(OnTurnEnd);
		}

		#endregion

		#region ILifeCycleListener

		public void LC_OnPause(bool pause)
		{
		}

		public void LC_OnFocusChanged(bool focus)
		{
		}

		public void LC_OnScreenSizeChanged(int screenWidth, int screenHeight)
		{
		}

		public void LC_OnUpdate(float dt)
		{
		}

		public void LC_OnUpdateGUI()
		{
		}

		public void LC_OnApplicationQuit()
		{
			Destroy();
		}

		public void LC_OnTouch(TouchPhase touchPhase, Vector2 position, int touchID)
		{
		}

		#endregion

		#region Signal handlers

		/// <summary>
		/// The turn-end state waits for FullScreenAdComplete, so it is posted here when no ad is
		/// shown; a shown ad posts it itself when it ends.
		/// </summary>
		private void OnTurnEnd()
		{
			bool shown = false;
			if (AdsAllowed)
			{
				if (_imaLoaded && _imaManager != null)
				{
					shown = _imaManager.ShowIma(AdConstantsSelector.AdConstants.AdsInterstitialSecondsBeforeSkip);
				}
				if (!shown && _interstitialLoaded && _interstitialManager != null)
				{
					shown = _interstitialManager.ShowInterstitial();
				}
			}

			if (!shown)
			{
				Singleton<AdSignals>.Instance.FullScreenAdComplete.Post();
			}
		}

		private void OnInterstitialLoaded()
		{
			_interstitialLoaded = true;
		}

		private void OnInterstitialGone()
		{
			_interstitialLoaded = false;
		}

		private void OnInterstitialFailedToLoad(string message)
		{
			_interstitialLoaded = false;
		}

		private void OnImaLoaded()
		{
			_imaLoaded = true;
		}

		private void OnImaGone()
		{
			_imaLoaded = false;
		}

		private void OnImaFailed(string message)
		{
			_imaLoaded = false;
		}

		private void OnTemporaryDisableAds(bool disable)
		{
			_temporaryDisabled = disable;
		}

		private void OnWasUpgradedFromPaid(bool wasPaid)
		{
			_wasUpgradedFromPaid = wasPaid;
		}

		/// <summary>
		/// The server sends the award's expiry date; an empty or unreadable date means no award.
		/// </summary>
		private void OnAdsDisabledByAward(string expiryDate)
		{
			DateTime until;
			_disabledByAwardUntil = DateTime.TryParse(expiryDate, out until) ? until : DateTime.MinValue;
		}

		#endregion
	}
}
