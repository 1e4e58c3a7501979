using System.Collections.Generic;
using Ads;
using cyteria.bellevo.framework;
using Network;
using Systems;
using Utils;

namespace RemoteConstants
{
	/// <summary>
	/// Settings the remote configuration can change (keys in Fields). Until remote values arrive
	/// RemoteConstantsReceived stays false and every value is its default: no forced update, no
	/// remote-driven feature (events, best word, local notes, dictionary updates, no-ads for coins,
	/// sunset), ads on as in the free build, and the three timer modes offered.
	/// </summary>
	public class RemoteConstantsManager : Singleton<RemoteConstantsManager>, IInitializable, IAdConstants, ILoggable
	{
		/// <summary>
		/// Timer modes in the order they are offered.
		/// </summary>
		private static readonly Speed[] _timerModeSpeeds = { Speed.speedTimerFast, Speed.speedTimerFaster, Speed.speedTimerFastest };

		private readonly Dictionary<Speed, int> _timerModeTimes = new Dictionary<Speed, int>
		{
			{ Speed.speedTimerFast, 5 * 60 * 1000 },
			{ Speed.speedTimerFaster, 3 * 60 * 1000 },
			{ Speed.speedTimerFastest, 1 * 60 * 1000 },
		};

		private readonly Dictionary<Speed, bool> _timerModeEnabled = new Dictionary<Speed, bool>
		{
			{ Speed.speedTimerFast, true },
			{ Speed.speedTimerFaster, true },
			{ Speed.speedTimerFastest, true },
		};

		/// <summary>
		/// Localisation ids (without "_STRID") describing each timer mode.
		/// </summary>
		private readonly Dictionary<Speed, string> _timerModeHALStrings = new Dictionary<Speed, string>
		{
			{ Speed.speedTimerFast, "GSCTM_TXT_TMGAME_FAST" },
			{ Speed.speedTimerFaster, "GSCTM_TXT_TMGAME_FASTER" },
			{ Speed.speedTimerFastest, "GSCTM_TXT_TMGAME_FASTEST" },
		};

		public RemoteConstantsManager()
		{
			ForcedUpdateVersion = "0.0.0";
			CatalogVersion = 0;
			AdsEnabled = true;
			BestWord_Enabled = false;
			RateAppFeatureOn = false;
			RateAppCooldownMinutes = 24 * 60;
			BestWord_RefreshTimeout = 60;
			IsLocalNotesFeatureOn = false;
			LocalNotesPeriods = new List<int>();
			DictionariesUpdatingFeatureEnabled = false;
			DictionaryVersionArray = new Dictionary<DictionariesUpdater.Dicts, int>();
			NoAdsNewGameCreate = false;
			NoAdsNewGamePrice = -1;
			SunsetJsonName = string.Empty;
			SunsetDateLocStrings = new string[] { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty };
		}

		public void Initialize(InstanceInitializedCallback initializedCallback = null)
		{
			if (initializedCallback != null)
			{
				initializedCallback(this);
			}
		}

		/// <summary>
		/// False until values have come from the remote configuration.
		/// </summary>
		public bool RemoteConstantsReceived { get; private set; }

		/// <summary>
		/// Lowest app version ("major.minor.build") allowed to run; "0.0.0" asks for no update.
		/// </summary>
		public string ForcedUpdateVersion { get; private set; }

		public int CatalogVersion { get; private set; }

		public bool BestWord_Enabled { get; private set; }

		/// <summary>
		/// The "rate us" prompt, and the number of minutes it waits before asking again.
		/// </summary>
		public bool RateAppFeatureOn { get; private set; }

		public int RateAppCooldownMinutes { get; private set; }

		/// <summary>
		/// Minutes between two requests for the best word of the day.
		/// </summary>
		public int BestWord_RefreshTimeout { get; private set; }

		public bool IsLocalNotesFeatureOn { get; private set; }

		/// <summary>
		/// Delays of the local notifications.
		/// </summary>
		public List<int> LocalNotesPeriods { get; private set; }

		public bool DictionariesUpdatingFeatureEnabled { get; private set; }

		/// <summary>
		/// Dictionary versions on the server; empty, so no dictionary counts as outdated.
		/// </summary>
		public Dictionary<DictionariesUpdater.Dicts, int> DictionaryVersionArray { get; private set; }

		public bool NoAdsNewGameCreate { get; private set; }

		/// <summary>
		/// Coins asked for a new game without ads; below 0 when the offer is not priced.
		/// </summary>
		public int NoAdsNewGamePrice { get; private set; }

		public string SunsetJsonName { get; private set; }

		/// <summary>
		/// Sunset dates by language: EN, FR, IT, DE, ES, PT.
		/// </summary>
		public string[] SunsetDateLocStrings { get; private set; }

		/// <summary>
		/// Names of the running special events.
		/// </summary>
		public string[] GetScrabbleEvents()
		{
			return new string[0];
		}

		public static IEnumerable<Speed> TimerModeSpeeds
		{
			get { return _timerModeSpeeds; }
		}

		public bool GetTimerModeEnabled(Speed speed)
		{
			bool enabled;
			return _timerModeEnabled.TryGetValue(speed, out enabled) && enabled;
		}

		/// <summary>
		/// Length of a timed match in milliseconds; 0 for a speed that is not a timer mode.
		/// </summary>
		public int GetTimeValue(Speed speed)
		{
			int time;
			return _timerModeTimes.TryGetValue(speed, out time) ? time : 0;
		}

		/// <summary>
		/// Same for the server's speed text, e.g. "TIMER_FAST".
		/// </summary>
		public int GetTimeValue(string speed)
		{
			return string.IsNullOrEmpty(speed) ? 0 : GetTimeValue(NetworkDefines.GetSpeedFromString(speed));
		}

		public string GetTimerModeHALString(string speed)
		{
			string halString;
			Speed mode = string.IsNullOrEmpty(speed) ? Speed.speedFast : NetworkDefines.GetSpeedFromString(speed);
			return _timerModeHALStrings.TryGetValue(mode, out halString) ? halString : _timerModeHALStrings[Speed.speedTimerFast];
		}

		#region IAdConstants

		public bool AdsEnabled { get; private set; }
		public int AdsDelayOnError { get { return 60; } }
		public bool AdsExtendedLogging { get { return false; } }
		public int AdsBannerCycleTime { get { return 30; } }
		public string AdsBannerPortraitUnitId { get { return string.Empty; } }
		public string AdsBannerLandscapeUnitId { get { return string.Empty; } }
		public UIUtils.VerticalAlignment AdsBannerLandscapeMainMenuPosition { get { return UIUtils.VerticalAlignment.Bottom; } }
		public UIUtils.VerticalAlignment AdsBannerPortraitMainMenuPosition { get { return UIUtils.VerticalAlignment.Bottom; } }
		public UIUtils.VerticalAlignment AdsBannerPortraitGameBoardPosition { get { return UIUtils.VerticalAlignment.Top; } }
		public UIUtils.VerticalAlignment AdsBannerLandscapeDictionaryPosition { get { return UIUtils.VerticalAlignment.Bottom; } }
		public UIUtils.VerticalAlignment AdsBannerPortraitDictionaryPosition { get { return UIUtils.VerticalAlignment.Bottom; } }
		public int AdsInterstitialSecondsBeforeSkip { get { return 5; } }
		public string AdsInterstitialUnitId { get { return string.Empty; } }
		public bool AdsImaEnabled { get { return false; } }
		public string AdsImaTag { get { return string.Empty; } }
		public int AdsInterstitialLoadinScreenWatchdogTime { get { return 10; } }
		public bool AdsNormalImaEnabledCellular { get { return false; } }
		public bool AdsNormalInterstitialEnabledCellular { get { return true; } }
		public int AdsNormalInterstitialTurnsPerAd { get { return 3; } }
		public int AdsNormalInterstitialTurnsPerAdCellular { get { return 3; } }
		public int AdsNormalInterstitialStandardToIma { get { return 1; } }
		public int AdsNormalInterstitialStandardToImaCellular { get { return 1; } }
		public bool AdsSpeedImaEnabledCellular { get { return false; } }
		public bool AdsSpeedInterstitialEnabledCellular { get { return true; } }
		public int AdsSpeedInterstitialTurnsPerAd { get { return 3; } }
		public int AdsSpeedInterstitialTurnsPerAdCellular { get { return 3; } }
		public int AdsSpeedInterstitialStandardToIma { get { return 1; } }
		public int AdsSpeedInterstitialStandardToImaCellular { get { return 1; } }
		public bool AdsMultiAIImaEnabledCellular { get { return false; } }
		public bool AdsMultiAIInterstitialEnabledCellular { get { return true; } }
		public int AdsMultiAIInterstitialTurnsPerAd { get { return 3; } }
		public int AdsMultiAIInterstitialTurnsPerAdCellular { get { return 3; } }
		public int AdsMultiAIInterstitialStandardToIma { get { return 1; } }
		public int AdsMultiAIInterstitialStandardToImaCellular { get { return 1; } }

		#endregion
	}
}
