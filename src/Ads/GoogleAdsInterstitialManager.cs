/*
 * Keeps one full-screen interstitial ad loaded, shows it on request, and reloads it after it is
 * closed or fails. The constructor registers with the lifecycle, then creates and loads the ad.
 * ShowInterstitial puts up a waiter view and flags the ad to be shown on the next LC_OnUpdate. Ad
 * events close that view and post AdSignals, and a close or a failure marks the ad for reload.
 * LC_OnUpdate counts down the reload delay and a watchdog for the waiter view, and LC_OnUpdateGUI
 * reloads once the delay has run out and the device is online.
 */
using cyteria.bellevo.framework;
using GoogleMobileAds.Api;
using Network;
using RemoteConstants;
using UnityEngine;

namespace Ads
{
	/// <summary>
	/// Responsible for displaying full screen advertisement
	/// </summary>
	public class GoogleAdsInterstitialManager :
		ILoggable,
		ILifeCycleListener
	{
		/// <summary>
		/// Null when the unit ID is empty or after DestroyInterstitial, so every use checks it
		/// first.
		/// </summary>
		private InterstitialAd _interstitial;
		private string _unitId;
		private bool _interstitialLoaded;
		/// <summary>
		/// Set after a close, a load failure or a watchdog timeout; LC_OnUpdateGUI polls it to
		/// reload, and ShowInterstitial refuses to show while it is set.
		/// </summary>
		private bool _interstitialReloadRequired;
		/// <summary>
		/// Seconds left before a reload may start. Each load failure adds _reloadOnErrorDelay, and
		/// LC_OnUpdate counts it down; with the default 120, one failure from 0 holds off the
		/// reload for 120 seconds.
		/// </summary>
		private float _timeToReload;
		private int _reloadOnErrorDelay;
		private FrameworkWaiterView loadingScreenView;

		public string AdProvider => _adProvider;

		/// <summary>
		/// Holds the provider text from the last AdLoaded event, and "non" until one arrives.
		/// </summary>
		private string _adProvider = "non";

		/// <summary>
		/// Set by ShowInterstitial and consumed by LC_OnUpdate, which calls Show on the next update
		/// tick.
		/// </summary>
		private bool _needShowOnNextFrame;
		/// <summary>
		/// Seconds before an unanswered waiter view is closed, read from remote constants on each
		/// show.
		/// </summary>
		private float _loadingScreenWatchDog;

		public GoogleAdsInterstitialManager(string unitId, int reloadOnErrorDelay = 120)
		{
			_reloadOnErrorDelay = reloadOnErrorDelay;
			GlobalContext.Get().GetInstance<ILifeCycle>().AddListener(this);
			_unitId = unitId;
			InitializeInterstitial();
			LoadInterstitial();
		}

		/// <summary>
		/// Reload interstitial... Can be used to change Ad Unit ID by example
		/// </summary>
		public void ReloadInterstitial(string unitId = null)
		{
			// A null or empty argument keeps the current unit ID.
			if (!string.IsNullOrEmpty(unitId))
			{
				_unitId = unitId;
			}
			DestroyInterstitial();
			// Cleared before loading so that LC_OnUpdateGUI does not start another reload while
			// this one is pending.
			_interstitialReloadRequired = false;
			InitializeInterstitial();
			LoadInterstitial();
		}

		public bool ShowInterstitial()
		{
			// _interstitialLoaded follows the AdLoaded and AdClosed events, while IsLoaded asks
			// the ad object itself; both must agree.
			if (_interstitial != null && _interstitialLoaded && !_interstitialReloadRequired && _interstitial.IsLoaded())
			{
				loadingScreenView = FrameworkWaiterView.Create(0f);
				_loadingScreenWatchDog = Singleton<RemoteConstantsManager>.Instance.AdsInterstitialLoadinScreenWatchdogTime;
				_needShowOnNextFrame = true;
				// True only means the show has been scheduled for the next update.
				return true;
			}
			return false;
		}

		private void CloseLoadingScreen()
		{
			if (loadingScreenView != null)
			{
				loadingScreenView.Remove();
				loadingScreenView = null;
			}
		}

		private void InitializeInterstitial()
		{
			// With no unit ID, no ad object is created, so LoadInterstitial only logs.
			if (_unitId == null || _unitId.Length == 0)
			{
				this.LogError("LoadInterstitial: Unit ID for interstitial is not set. Probably advertisment' settings were not loaded.", LoggingCategory.Obligatory);
				return;
			}

			_interstitial = new InterstitialAd(_unitId);
			_interstitial.SwitchExtendedLogging(Singleton<RemoteConstantsManager>.Instance.AdsExtendedLogging);

			_interstitial.AdFailedToLoad+= (_, e) =>
			{
				this.Log("Interstitial AdFailedToLoad", LoggingCategory.Ads);
				Singleton<AdSignals>.Instance.InterstitialFailedToLoad.Post(e.Message);
				_interstitialLoaded = false;
				_interstitialReloadRequired = true;
				// Adds to any delay still remaining, so a second failure 30 seconds after the
				// first leaves 90 + 120 = 210 seconds.
				_timeToReload += _reloadOnErrorDelay;
				CloseLoadingScreen();
				// Posted on a failure as well as on a close, so its listeners see both outcomes.
				Singleton<AdSignals>.Instance.FullScreenAdComplete.Post();
			};
				
			_interstitial.AdClosed += (_, __) =>
			{
				this.Log("Interstitial AdClosed", LoggingCategory.Ads);
				_interstitialLoaded = false;
				_interstitialReloadRequired = true;
				Singleton<AdSignals>.Instance.InterstitialClosed.Post();
				Singleton<AdSignals>.Instance.FullScreenAdComplete.Post();
				CloseLoadingScreen();
			};

			_interstitial.AdClosing += (_, __) =>
			{
				this.Log("Interstitial AdClosing", LoggingCategory.Ads);
				Singleton<AdSignals>.Instance.InterstitialClosing.Post();
				CloseLoadingScreen();
			};

			_interstitial.AdLeftApplication += (_, __) =>
			{
				this.Log("Interstitial AdLeftApplication", LoggingCategory.Ads);
				Singleton<AdSignals>.Instance.InterstitialLeftApplication.Post();
				CloseLoadingScreen();
			};
				
			_interstitial.AdLoaded+= (_, e) =>
			{
				this.Log("Interstitial AdLoaded, Provider: " + e.Message, LoggingCategory.Ads);
				// On this event e.Message carries the provider name, while on AdFailedToLoad it
				// carries error text.
				_adProvider = e.Message;
				_interstitialLoaded = true;
				Singleton<AdSignals>.Instance.InterstitialLoaded.Post();
				CloseLoadingScreen();
			};

			_interstitial.AdOpened+= (_, __) =>
			{
				this.Log("Interstitial AdOpened", LoggingCategory.Ads);
				Singleton<AdSignals>.Instance.InterstitialOpened.Post();
				CloseLoadingScreen();
			};
		}

		private void LoadInterstitial()
		{
			// Cleared before each request, so ShowInterstitial waits for this request's AdLoaded.
			_interstitialLoaded = false;
			if (_interstitial != null)
			{
				this.Log("LoadInterstitial: Started loading interstitial.", LoggingCategory.Ads);
				var request = GoogleAdsUtils.CreateAdRequest();
				_interstitial.LoadAd(request);
			}
			else
			{
				this.Log("LoadInterstitial called, interstitial is null", LoggingCategory.Ads);
			}
		}

		private void DestroyInterstitial()
		{
			_interstitialLoaded = false;

			if (_interstitial != null)
			{
				_interstitial.Destroy();
			}
			// Nulled in every case, so later calls see no ad until InitializeInterstitial runs
			// again.
			_interstitial = null;
		}

		#region ILifeCycleListener

		public virtual void LC_OnPause(bool pause)
		{
		}

		public virtual void LC_OnFocusChanged(bool focus)
		{
		}

		public virtual void LC_OnScreenSizeChanged(int screenWidth, int screenHeight)
		{
		}

		public virtual void LC_OnUpdate(float dt)
		{
			if (_needShowOnNextFrame)
			{
				_needShowOnNextFrame = false;
				_interstitial.Show();
			}
			// Stops at zero or below, which LC_OnUpdateGUI treats as ready.
			if (_timeToReload > 0)
			{
				_timeToReload -= dt;
			}
			if (loadingScreenView != null)
			{
				_loadingScreenWatchDog -= dt;
				// On expiry the reload delay is zeroed and a reload is flagged, so the next online
				// LC_OnUpdateGUI replaces the ad at once.
				if (_loadingScreenWatchDog < 0)
				{
					this.Log("GoogleIma Loading sceen watch dog triggered", LoggingCategory.Ads);
					_timeToReload = 0;
					_interstitialReloadRequired = true;
					CloseLoadingScreen();
				}
			}
		}

		public virtual void LC_OnUpdateGUI()
		{
			// After a close the delay is usually 0, so the reload happens on the next online GUI
			// tick. After a failure it waits for the countdown to finish.
			if (_interstitialReloadRequired && NetworkState.IsConnectedToNetwork() && _timeToReload <= 0)
			{
				this.ReloadInterstitial();
			}
		}

		public virtual void LC_OnApplicationQuit()
		{
			GlobalContext.Get().GetInstance<ILifeCycle>().RemoveListener(this);
		}

		public virtual void LC_OnTouch(TouchPhase touchPhase, Vector2 position, int touchID)
		{
		}

		#endregion ILifeCycleListener
	}
}
