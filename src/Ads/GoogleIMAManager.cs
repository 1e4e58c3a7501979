/*
 * Loads Google IMA video ads and shows them over a loading screen, driven by lifecycle callbacks.
 * The constructor registers for lifecycle events, builds the IMA instance and flags a reload, so
 * the first load happens on an LC_OnUpdateGUI tick when the network is up and the reload timer has
 * run out. ShowIma only opens the loading screen and arms a flag, and the next LC_OnUpdate makes
 * the actual Show call. IMA events update the shared flags, post AdSignals and close the loading
 * screen. Errors push back the reload timer, and a watchdog closes a loading screen that stays
 * open too long.
 */
using cyteria.bellevo.framework;
using GoogleIMA.Api;
using UnityEngine;
using RemoteConstants;

namespace Ads
{
	/// <summary>
	/// Instead of AdMob GoogleIMAManager, which showing ad fullscreen only
	/// IMA bridge in unity show video ad and add in loading screen
	/// </summary>
	public class GoogleIMAManager : ILoggable, ILifeCycleListener
	{
		private GoogleImaManager _googleIma;
		private bool _imaLoaded;
		private bool _imaAdReloadRequired;
		private int _skipButtonDelayInSeconds;

		/// <summary>
		/// Fallback ad tag, used by LoadIma whenever _currentUnitId is null or empty.
		/// </summary>
		private const string _testImaUnitId = "http://pubads.g.doubleclick.net/gampad/ads?sz=400x300&iu=%2F6062%2Fhanna_MA_group%2Fvideo_comp_app&ciu_szs=&impl=s&gdfp_req=1&env=vp&output=xml_vast2&unviewed_position_start=1&m_ast=vast&url=%5breferrer_url%5d&correlator=%5btimestamp";
		/// <summary>
		/// Appended to the ad tag by LoadIma when AgeComplianceManager reports the user as
		/// underage.
		/// </summary>
		private const string _imaTFCDlag = "&tfcd=1";

		private string _currentUnitId;

		/// <summary>
		/// Countdown that must reach zero or below before LC_OnUpdateGUI may reload. Each error
		/// adds _reloadOnErrorDelay, so two errors in a row with the default 120 leave it near 240.
		/// </summary>
		private float _timeToReload;
		/// <summary>
		/// Counts down only while loadingScreenView is open. It starts from the remote watchdog
		/// time set in ShowIma.
		/// </summary>
		private float _loadingScreenWatchDog;
		private int _reloadOnErrorDelay;
		private FrameworkWaiterView loadingScreenView;
		/// <summary>
		/// Set by ShowIma so that _googleIma.Show runs on the next LC_OnUpdate instead of inside
		/// the caller.
		/// </summary>
		private bool _needShowOnNextFrame;
		private bool _contentWasPaused;

		/// <summary>
		/// True means no shown ad is waiting for ImaStarted. It starts true so the first load does
		/// not show itself.
		/// </summary>
		private bool _lastImaShown;

		/// <summary>
		/// reloadOnErrorDelay is added to _timeToReload, which LC_OnUpdate lowers by dt. No load
		/// starts here; _imaAdReloadRequired leaves the first load to LC_OnUpdateGUI.
		/// </summary>
		public GoogleIMAManager(string unitId, int reloadOnErrorDelay = 120)
		{
			_reloadOnErrorDelay = reloadOnErrorDelay;
			_currentUnitId = unitId;
			GlobalContext.Get().GetInstance<ILifeCycle>().AddListener(this);
			InitializeIma();
			_imaAdReloadRequired = true;
			_lastImaShown = true;
		}

		/// <summary>
		/// Can be called any number of times; after the first call the null check makes it a no-op.
		/// </summary>
		void CloseLoadingScreen()
		{
			if (loadingScreenView != null)
			{
				loadingScreenView.Remove();
				loadingScreenView = null;
			}
		}

		/// <summary>
		/// Creates a fresh IMA instance and subscribes every handler to it. It also clears the
		/// pause flag so a resume cannot be signalled without a new pause.
		/// </summary>
		void InitializeIma()
		{
			_googleIma = new GoogleImaManager();
			_contentWasPaused = false;
			_googleIma.SwitchExtendedLogging(RemoteConstantsManager.Instance.AdsExtendedLogging);
			_googleIma.ImaAdLoaded += (object sender, System.EventArgs e) =>
				{
					// Lets ShowIma proceed, since it checks and then consumes this flag.
					_imaLoaded = true;
					AdSignals.Instance.ImaLoaded.Post();
					// After ShowIma, _lastImaShown stays false until ImaStarted or ImaError. A load that
					// arrives in that gap shows again with the same skip delay.
					if (!_lastImaShown)
					{
						ShowIma(_skipButtonDelayInSeconds);
					}
					if (this.IsLogEnabled())
					{
						this.Log("GoogleIma AdLoaded", LoggingCategory.Ads);
					}
				};

			_googleIma.ImaAllAdsCompleted += (object sender, System.EventArgs e) =>
				{
					// Makes the next LC_OnUpdateGUI tick fetch a new ad, provided the network is
					// up and the timer has run out.
					_imaAdReloadRequired = true;
					if (this.IsLogEnabled())
					{
						this.Log("GoogleIma ImaAllAdsCompleted", LoggingCategory.Ads);
					}
					AdSignals.Instance.FullScreenAdComplete.Post();
					CloseLoadingScreen();
				};

			_googleIma.ImaClicked += (object sender, System.EventArgs e) =>
				{
					if (this.IsLogEnabled())
					{
						this.Log("GoogleIma ImaClicked", LoggingCategory.Ads);
					}
					CloseLoadingScreen();
				};

			_googleIma.ImaCompleted += (object sender, System.EventArgs e) =>
				{
					if (this.IsLogEnabled())
					{
						this.Log("GoogleIma ImaCompleted", LoggingCategory.Ads);
					}
					CloseLoadingScreen();
				};

			_googleIma.ImaContentPauseRequested += (object sender, System.EventArgs e) =>
				{
					_contentWasPaused = true;
					AdSignals.Instance.IMAContentPauseRequested.Post();
					if (this.IsLogEnabled())
					{
						this.Log("GoogleIma ImaContentPauseRequested", LoggingCategory.Ads);
					}
					CloseLoadingScreen();
				};

			_googleIma.ImaContentResumeRequested += (object sender, System.EventArgs e) =>
				{
					// Posts the resume signal at most once per pause and ignores resumes that had
					// no pause before them.
					if (_contentWasPaused)
					{
						_contentWasPaused = false;
						AdSignals.Instance.IMAContentResumeRequested.Post();
					}
					if (this.IsLogEnabled())
					{
						this.Log("GoogleIma ImaContentResumeRequested", LoggingCategory.Ads);
					}
					CloseLoadingScreen();
				};

			_googleIma.ImaError += (object sender, ImaErrorEventArgs e) =>
				{
					// Adds to the remaining time rather than overwriting it, so errors in quick
					// succession delay the next reload further.
					_timeToReload += _reloadOnErrorDelay;
					// Cancels any pending automatic show, so a load arriving after the failure is
					// not shown unasked.
					_lastImaShown = true;
					_imaAdReloadRequired = true;
					AdSignals.Instance.ImaFailed.Post(e.ErrorDescription);
					if (this.IsLogEnabled())
					{
						this.LogTrace("GoogleIma ImaError: " + e.ErrorDescription, LoggingCategory.Ads);
					}
					AdSignals.Instance.FullScreenAdComplete.Post();
					CloseLoadingScreen();
				};

			_googleIma.ImaFirstQuartile += (object sender, System.EventArgs e) =>
				{
					if (this.IsLogEnabled())
					{
						this.Log("GoogleIma ImaFirstQuartile", LoggingCategory.Ads);
					}
				};

			_googleIma.ImaMidPoint += (object sender, System.EventArgs e) =>
				{
					if (this.IsLogEnabled())
					{
						this.Log("GoogleIma ImaMidPoint", LoggingCategory.Ads);
					}
				};

			_googleIma.ImaPaused += (object sender, System.EventArgs e) =>
				{
					if (this.IsLogEnabled())
					{
						this.Log("GoogleIma ImaPaused", LoggingCategory.Ads);
					}
					CloseLoadingScreen();
				};

			_googleIma.ImaResumed += (object sender, System.EventArgs e) =>
				{
					if (this.IsLogEnabled())
					{
						this.Log("GoogleIma ImaResumed", LoggingCategory.Ads);
					}
					CloseLoadingScreen();
				};

			_googleIma.ImaSkipped += (object sender, System.EventArgs e) =>
				{
					if (this.IsLogEnabled())
					{
						this.Log("GoogleIma ImaSkipped", LoggingCategory.Ads);
					}
					// Treated the same as all ads completing: a reload is scheduled and waiting
					// callers are told the ad is over.
					_imaAdReloadRequired = true;
					AdSignals.Instance.FullScreenAdComplete.Post();
					CloseLoadingScreen();
				};

			_googleIma.ImaStarted += (object sender, System.EventArgs e) =>
				{
					AdSignals.Instance.ImaOpened.Post();
					_lastImaShown = true;
					if (this.IsLogEnabled())
					{
						this.Log("GoogleIma ImaStarted", LoggingCategory.Ads);
					}
					CloseLoadingScreen();
				};

			_googleIma.ImaThirdQuartile += (object sender, System.EventArgs e) =>
				{
					if (this.IsLogEnabled())
					{
						this.Log("GoogleIma ImaThirdQuartile", LoggingCategory.Ads);
					}
				};
		}

		void LoadIma()
		{
			// For example, with an empty unit id and an underage user, the request uses the test
			// tag followed by the child flag.
			_googleIma.LoadAd((string.IsNullOrEmpty(_currentUnitId) ? _testImaUnitId : _currentUnitId) + 
			                    (Systems.AgeComplianceManager.Instance.IsUserUnderage() ? _imaTFCDlag : string.Empty));
		}

		/// <summary>
		/// Dismisses any current ad and clears the reload flag before loading, so LC_OnUpdateGUI
		/// does not start another load on every tick while this one is pending.
		/// </summary>
		public void ReloadIma(string unitId)
		{
			_currentUnitId = unitId;
			_imaLoaded = false;
			_googleIma.Dismiss();
			_imaAdReloadRequired = false;
			LoadIma();
		}

		/// <summary>
		/// Returns false, and does nothing, unless an ad has loaded since the last show. The
		/// default -1 is passed on unchanged to _googleIma.Show.
		/// </summary>
		public bool ShowIma(int skipButtonDelayInSeconds = -1)
		{
			if (_imaLoaded)
			{
				_imaLoaded = false;
				loadingScreenView = FrameworkWaiterView.Create(0f);
				_loadingScreenWatchDog = RemoteConstantsManager.Instance.AdsInterstitialLoadinScreenWatchdogTime;
				_needShowOnNextFrame = true;
				_lastImaShown = false;
				_skipButtonDelayInSeconds = skipButtonDelayInSeconds;

				return true;
			}

			return false;
		}

		public virtual void LC_OnPause(bool pause)
		{
		}

		public virtual void LC_OnFocusChanged(bool focus)
		{
		}

		public virtual void LC_OnScreenSizeChanged(int screenWidth, int screenHeight)
		{
		}

		/// <summary>
		/// Runs the deferred Show, counts down the reload delay and checks the loading-screen
		/// watchdog.
		/// </summary>
		public virtual void LC_OnUpdate(float dt)
		{
			if (_needShowOnNextFrame)
			{
				_needShowOnNextFrame = false;
				_googleIma.Show(_skipButtonDelayInSeconds);
			}
			if (_timeToReload > 0)
			{
				// May go slightly below zero. LC_OnUpdateGUI tests <= 0, and a later error adds
				// its delay to the negative value.
				_timeToReload -= dt;
			}

			if (loadingScreenView != null)
			{
				_loadingScreenWatchDog -= dt;
				if (_loadingScreenWatchDog < 0)
				{
					if (this.IsLogEnabled())
					{
						this.Log("GoogleIma Loading sceen watch dog triggered", LoggingCategory.Ads);
					}
					// Clears any error delay and requests a reload, so the next GUI tick reloads
					// at once if the network is connected.
					_timeToReload = 0;
					_imaAdReloadRequired = true;
					CloseLoadingScreen();
				}
			}
		}

		public virtual void LC_OnUpdateGUI()
		{
			// All three conditions must hold; for example, after one error a reload waits about
			// _reloadOnErrorDelay even while connected.
			if (_imaAdReloadRequired && Network.NetworkState.IsConnectedToNetwork() && _timeToReload <= 0)
			{
				ReloadIma(_currentUnitId);
			}
		}

		public virtual void LC_OnApplicationQuit()
		{
			// Removes the listener that the constructor added.
			GlobalContext.Get().GetInstance<cyteria.bellevo.framework.ILifeCycle>().RemoveListener(this);
		}

		public virtual void LC_OnTouch(UnityEngine.TouchPhase touchPhase, UnityEngine.Vector2 position, int touchID)
		{
		}
	}
}
