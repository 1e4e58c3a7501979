using System.Collections.Generic;
using Ads;
using cyteria.bellevo.framework;
using Game;
using Network;
using SimpleJSON;
using Systems;
using UnityEngine;
using Utils;

namespace RemoteConstants
{
	/// <summary>
	/// Settings the remote configuration can change (keys in Fields). Until remote values arrive
	/// RemoteConstantsReceived stays false and every value is its default: no forced update, no
	/// remote-driven feature (update proposal, events, best word, local notes, dictionary updates, no-ads for coins,
	/// sunset), ads on as in the free build, and the three timer modes offered. The values are
	/// read once at start from the JSON file the game's asset CDN publishes; then
	/// GameSignals.NewRemoteConstants tells the listeners.
	/// </summary>
	public class RemoteConstantsManager : Singleton<RemoteConstantsManager>, IInitializable, IAdConstants, ILoggable, IGameDataListener, ILifeCycleListener
	{
		private const string REMOTE_CONSTANTS_URL = "https://catalog.example/cdn-scrabble-assets/constants/remote_constants.json";

		private readonly WebClient _client = new WebClient(false);

		/// <summary>
		/// The field starts as an empty array so that GetScrabbleEvents never returns null, even
		/// before or without remote values.
		/// </summary>
		private string[] _scrabbleEvents = new string[0];

		[Inject]
		public ILifeCycle LifeCycle { get; set; }

		/// <summary>
		/// Timer modes in the order they are offered.
		/// </summary>
		private static readonly Speed[] _timerModeSpeeds = { Speed.speedTimerFast, Speed.speedTimerFaster, Speed.speedTimerFastest };

		/// <summary>
		/// The values are in milliseconds: 5 * 60 * 1000 = 300000 for five minutes, 180000 for
		/// three, and 60000 for one.
		/// </summary>
		private readonly Dictionary<Speed, int> _timerModeTimes = new Dictionary<Speed, int>
		{
			{ Speed.speedTimerFast, 5 * 60 * 1000 },
			{ Speed.speedTimerFaster, 3 * 60 * 1000 },
			{ Speed.speedTimerFastest, 1 * 60 * 1000 },
		};

		/// <summary>
		/// All three modes start enabled, so every timer mode is offered until the remote file
		/// turns one off.
		/// </summary>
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

		/// <summary>
		/// The remote key of each dictionary's version.
		/// </summary>
		private static readonly Dictionary<DictionariesUpdater.Dicts, string> _dictionaryVersionFields = new Dictionary<DictionariesUpdater.Dicts, string>
		{
			{ DictionariesUpdater.Dicts.Collins, Fields.RC_FIELD_DICTIONARY_VERSION_EN_COLLINS },
			{ DictionariesUpdater.Dicts.TWL, Fields.RC_FIELD_DICTIONARY_VERSION_EN_TWL },
			{ DictionariesUpdater.Dicts.Merriam_Webster, Fields.RC_FIELD_DICTIONARY_VERSION_EN_MERRIAM_WEBSTER },
			{ DictionariesUpdater.Dicts.French, Fields.RC_FIELD_DICTIONARY_VERSION_FR },
			{ DictionariesUpdater.Dicts.Spanish, Fields.RC_FIELD_DICTIONARY_VERSION_SP },
			{ DictionariesUpdater.Dicts.Italian, Fields.RC_FIELD_DICTIONARY_VERSION_IT },
			{ DictionariesUpdater.Dicts.German, Fields.RC_FIELD_DICTIONARY_VERSION_DE },
			{ DictionariesUpdater.Dicts.Portuguese, Fields.RC_FIELD_DICTIONARY_VERSION_PT },
		};

		public RemoteConstantsManager()
		{
			// "0.0.0" is at or below any app version, so no forced update is asked for.
			ForcedUpdateVersion = "0.0.0";
			UpdateInterstitialShow = false;
			UpdateInterstitialImageURL = string.Empty;
			UpdateInterstitialUpdateLink = string.Empty;
			UpdateInterstitialClosable = true;
			UpdateInterstitialPeriod = 0;
			// With "0.0.0" no app version counts as below it, so the update proposal never shows.
			UpdateMinimalVersionNotToShowInterstitial = "0.0.0";
			CatalogVersion = 0;
			// Ads start on, as in the free build, so a missing or failed remote file never turns
			// them off.
			AdsEnabled = true;
			AdsDelayOnError = 60;
			AdsExtendedLogging = false;
			AdsBannerCycleTime = 30;
			AdsBannerPortraitUnitId = string.Empty;
			AdsBannerLandscapeUnitId = string.Empty;
			AdsBannerLandscapeMainMenuPosition = UIUtils.VerticalAlignment.Bottom;
			AdsBannerPortraitMainMenuPosition = UIUtils.VerticalAlignment.Bottom;
			AdsBannerPortraitGameBoardPosition = UIUtils.VerticalAlignment.Top;
			AdsBannerLandscapeDictionaryPosition = UIUtils.VerticalAlignment.Bottom;
			AdsBannerPortraitDictionaryPosition = UIUtils.VerticalAlignment.Bottom;
			AdsInterstitialSecondsBeforeSkip = 5;
			AdsInterstitialUnitId = string.Empty;
			AdsImaEnabled = false;
			AdsImaTag = string.Empty;
			AdsInterstitialLoadinScreenWatchdogTime = 10;
			AdsNormalImaEnabledCellular = false;
			AdsNormalInterstitialEnabledCellular = true;
			AdsNormalInterstitialTurnsPerAd = 3;
			AdsNormalInterstitialTurnsPerAdCellular = 3;
			AdsNormalInterstitialStandardToIma = 1;
			AdsNormalInterstitialStandardToImaCellular = 1;
			AdsSpeedImaEnabledCellular = false;
			AdsSpeedInterstitialEnabledCellular = true;
			AdsSpeedInterstitialTurnsPerAd = 3;
			AdsSpeedInterstitialTurnsPerAdCellular = 3;
			AdsSpeedInterstitialStandardToIma = 1;
			AdsSpeedInterstitialStandardToImaCellular = 1;
			AdsMultiAIImaEnabledCellular = false;
			AdsMultiAIInterstitialEnabledCellular = true;
			AdsMultiAIInterstitialTurnsPerAd = 3;
			AdsMultiAIInterstitialTurnsPerAdCellular = 3;
			AdsMultiAIInterstitialStandardToIma = 1;
			AdsMultiAIInterstitialStandardToImaCellular = 1;
			BestWord_Enabled = false;
			RateAppFeatureOn = false;
			// 24 * 60 = 1440 minutes, so the "rate us" prompt waits one day before asking again.
			RateAppCooldownMinutes = 24 * 60;
			BestWord_RefreshTimeout = 60;
			IsLocalNotesFeatureOn = false;
			// An empty list means no local notifications are scheduled until the remote file
			// supplies delays.
			LocalNotesPeriods = new List<int>();
			DictionariesUpdatingFeatureEnabled = false;
			// This starts empty, so no dictionary counts as outdated until versions arrive.
			DictionaryVersionArray = new Dictionary<DictionariesUpdater.Dicts, int>();
			NoAdsNewGameCreate = false;
			// -1 marks the offer as not priced.
			NoAdsNewGamePrice = -1;
			SunsetJsonName = string.Empty;
			// There are six slots, one per language, in the order EN, FR, IT, DE, ES, PT.
			SunsetDateLocStrings = new string[] { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty };
		}

		public void Initialize(InstanceInitializedCallback initializedCallback = null)
		{
			// The response is only delivered while LC_OnUpdate pumps _client. Registering as a
			// listener is what makes the request below ever complete.
			LifeCycle.AddListener(this);
			_client.GETRequest(this, REMOTE_CONSTANTS_URL, RequestType.GET_REMOTE_CONSTANTS);

			// This fires right away, before the remote values arrive, so anything read at this
			// point still holds the constructor defaults.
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

		/// <summary>
		/// The proposal to update: shown while on and the app's version is below
		/// UpdateMinimalVersionNotToShowInterstitial, at most once per UpdateInterstitialPeriod
		/// minutes; its image, the link a tap opens, and whether it can be closed.
		/// </summary>
		public bool UpdateInterstitialShow { get; private set; }

		public string UpdateInterstitialImageURL { get; private set; }

		public string UpdateInterstitialUpdateLink { get; private set; }

		public bool UpdateInterstitialClosable { get; private set; }

		public int UpdateInterstitialPeriod { get; private set; }

		public string UpdateMinimalVersionNotToShowInterstitial { get; private set; }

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
		/// Dictionary versions on the server, for the dictionaries the remote values name; none
		/// until they arrive, so no dictionary counts as outdated.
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
			return _scrabbleEvents;
		}

		public static IEnumerable<Speed> TimerModeSpeeds
		{
			get { return _timerModeSpeeds; }
		}

		public bool GetTimerModeEnabled(Speed speed)
		{
			bool enabled;
			// A speed that is not a timer mode counts as disabled.
			return _timerModeEnabled.TryGetValue(speed, out enabled) && enabled;
		}

		/// <summary>
		/// Length of a timed match in milliseconds; 0 for a speed that is not a timer mode.
		/// </summary>
		public int GetTimeValue(Speed speed)
		{
			int time;
			// A speed without an entry yields 0 rather than throwing.
			return _timerModeTimes.TryGetValue(speed, out time) ? time : 0;
		}

		/// <summary>
		/// Same for the server's speed text, e.g. "TIMER_FAST".
		/// </summary>
		public int GetTimeValue(string speed)
		{
			// A null or empty string gives 0 without being parsed.
			return string.IsNullOrEmpty(speed) ? 0 : GetTimeValue(NetworkDefines.GetSpeedFromString(speed));
		}

		public string GetTimerModeHALString(string speed)
		{
			string halString;
			// An empty or null speed is not parsed; it maps to speedFast, which has no entry and
			// so takes the fallback.
			Speed mode = string.IsNullOrEmpty(speed) ? Speed.speedFast : NetworkDefines.GetSpeedFromString(speed);
			// A speed outside the timer modes falls back to the Fast text. This includes the
			// speedFast used for an empty string. The fallback key is always present, so the
			// indexer cannot throw.
			return _timerModeHALStrings.TryGetValue(mode, out halString) ? halString : _timerModeHALStrings[Speed.speedTimerFast];
		}

		public void OnRequestSucceed(RequestType requestType, HTTPGameData gameData)
		{
			HTTPWebRequestData webData = gameData as HTTPWebRequestData;
			// A response counts only when it is web data with no error and parses to a JSON
			// object. Anything else, including an array or a bare value, goes down the failure
			// path, so RemoteConstantsReceived stays false and NewRemoteConstants is not posted.
			JSONNode json = webData != null && gameData.ErrorData == null ? JSON.Parse(webData.rawData) : null;
			if (json == null || !json.IsObject)
			{
				OnRequestFailed(requestType, TransmissionErrorCode.CODE_ERROR_GENERIC);
				return;
			}

			// Each Read gets the current value as its fallback, so a key missing from the file
			// leaves that setting unchanged rather than resetting it.
			ForcedUpdateVersion = Read(json, Fields.RC_FIELD_FORCED_UPDATE_VERSION, ForcedUpdateVersion);
			UpdateInterstitialShow = Read(json, Fields.RC_FIELD_UPDATE_INTERSTITIAL_SHOW, UpdateInterstitialShow);
			UpdateInterstitialImageURL = Read(json, Fields.RC_FIELD_UPDATE_INTERSTITIAL_IMAGE_URL, UpdateInterstitialImageURL);
			UpdateInterstitialUpdateLink = Read(json, Fields.RC_FIELD_UPDATE_INTERSTITIAL_UPDATE_LINK, UpdateInterstitialUpdateLink);
			UpdateInterstitialClosable = Read(json, Fields.RC_FIELD_UPDATE_INTERSTITIAL_CLOSABLE, UpdateInterstitialClosable);
			UpdateInterstitialPeriod = Read(json, Fields.RC_FIELD_UPDATE_INTERSTITIAL_PERIOD, UpdateInterstitialPeriod);
			UpdateMinimalVersionNotToShowInterstitial = Read(json, Fields.RC_FIELD_UPDATE_MINIMAL_VERSION_NOT_TO_SHOW_INTERSTITIAL, UpdateMinimalVersionNotToShowInterstitial);
			CatalogVersion = Read(json, Fields.RC_FIELD_CATALOG_VERSION, CatalogVersion);
			AdsEnabled = Read(json, Fields.RC_FIELD_ADS_ENABLED, AdsEnabled);
			AdsDelayOnError = Read(json, Fields.RC_FIELD_ADS_DELAYONERROR, AdsDelayOnError);
			AdsExtendedLogging = Read(json, Fields.RC_FIELD_ADS_EXTENDEDLOGGING, AdsExtendedLogging);
			AdsBannerCycleTime = Read(json, Fields.RC_FIELD_BANNER_AD_CYCLE_TIME, AdsBannerCycleTime);
			AdsBannerPortraitUnitId = Read(json, Fields.RC_FIELD_BANNER_PORTRAIT_UNIT_ID, AdsBannerPortraitUnitId);
			AdsBannerLandscapeUnitId = Read(json, Fields.RC_FIELD_BANNER_LANDSCAPE_UNIT_ID, AdsBannerLandscapeUnitId);
			// The cast does not check the range: the remote integer must be a defined
			// VerticalAlignment value, or the property holds a value outside the enum.
			AdsBannerLandscapeMainMenuPosition = (UIUtils.VerticalAlignment) Read(json, Fields.RC_FIELD_BANNER_LANDSCAPE_MAIN_MENU_POSITION, (int) AdsBannerLandscapeMainMenuPosition);
			AdsBannerPortraitMainMenuPosition = (UIUtils.VerticalAlignment) Read(json, Fields.RC_FIELD_BANNER_PORTRAIT_MAIN_MENU_POSITION, (int) AdsBannerPortraitMainMenuPosition);
			AdsBannerPortraitGameBoardPosition = (UIUtils.VerticalAlignment) Read(json, Fields.RC_FIELD_BANNER_PORTRAIT_GAME_BOARD_POSITION, (int) AdsBannerPortraitGameBoardPosition);
			AdsBannerLandscapeDictionaryPosition = (UIUtils.VerticalAlignment) Read(json, Fields.RC_FIELD_BANNER_LANDSCAPE_DICTIONARY_POSITION, (int) AdsBannerLandscapeDictionaryPosition);
			AdsBannerPortraitDictionaryPosition = (UIUtils.VerticalAlignment) Read(json, Fields.RC_FIELD_BANNER_PORTRAIT_DICTIONARY_POSITION, (int) AdsBannerPortraitDictionaryPosition);
			AdsInterstitialSecondsBeforeSkip = Read(json, Fields.RC_FIELD_INTERSTITIAL_SECONDS_BEFORE_SKIP, AdsInterstitialSecondsBeforeSkip);
			AdsInterstitialUnitId = Read(json, Fields.RC_FIELD_INTERSTITIAL_GOOGLE_ADS_UNIT_ID, AdsInterstitialUnitId);
			AdsImaEnabled = Read(json, Fields.RC_FIELD_INTERSTITIAL_IMA_ENABLED, AdsImaEnabled);
			AdsImaTag = Read(json, Fields.RC_FIELD_INTERSTITIAL_IMA_TAG, AdsImaTag);
			AdsInterstitialLoadinScreenWatchdogTime = Read(json, Fields.RC_FIELD_INTERSTITIAL_LOADING_SCREEN_WATCHDOG_TIME, AdsInterstitialLoadinScreenWatchdogTime);
			AdsNormalImaEnabledCellular = Read(json, Fields.RC_FIELD_INTERSTITIAL_NORMAL_CELLULAR_IMA_ENABLED, AdsNormalImaEnabledCellular);
			AdsNormalInterstitialEnabledCellular = Read(json, Fields.RC_FIELD_INTERSTITIAL_NORMAL_CELLULAR_GOOGLE_ADS_ENABLED, AdsNormalInterstitialEnabledCellular);
			AdsNormalInterstitialTurnsPerAd = Read(json, Fields.RC_FIELD_INTERSTITIAL_NORMAL_TURNS_PER_AD, AdsNormalInterstitialTurnsPerAd);
			AdsNormalInterstitialTurnsPerAdCellular = Read(json, Fields.RC_FIELD_INTERSTITIAL_NORMAL_CELLULAR_TURNS_PER_AD, AdsNormalInterstitialTurnsPerAdCellular);
			AdsNormalInterstitialStandardToIma = Read(json, Fields.RC_FIELD_INTERSTITIAL_NORMAL_STANDARD_TO_IMA_RATIO, AdsNormalInterstitialStandardToIma);
			AdsNormalInterstitialStandardToImaCellular = Read(json, Fields.RC_FIELD_INTERSTITIAL_NORMAL_CELLULAR_STANDARD_TO_IMA_RATIO, AdsNormalInterstitialStandardToImaCellular);
			AdsSpeedImaEnabledCellular = Read(json, Fields.RC_FIELD_INTERSTITIAL_SPEEDPLAY_CELLULAR_IMA_ENABLED, AdsSpeedImaEnabledCellular);
			AdsSpeedInterstitialEnabledCellular = Read(json, Fields.RC_FIELD_INTERSTITIAL_SPEEDPLAY_CELLULAR_GOOGLE_ADS_ENABLED, AdsSpeedInterstitialEnabledCellular);
			AdsSpeedInterstitialTurnsPerAd = Read(json, Fields.RC_FIELD_INTERSTITIAL_SPEEDPLAY_TURNS_PER_AD, AdsSpeedInterstitialTurnsPerAd);
			AdsSpeedInterstitialTurnsPerAdCellular = Read(json, Fields.RC_FIELD_INTERSTITIAL_SPEEDPLAY_CELLULAR_TURNS_PER_AD, AdsSpeedInterstitialTurnsPerAdCellular);
			AdsSpeedInterstitialStandardToIma = Read(json, Fields.RC_FIELD_INTERSTITIAL_SPEEDPLAY_STANDARD_TO_IMA_RATIO, AdsSpeedInterstitialStandardToIma);
			AdsSpeedInterstitialStandardToImaCellular = Read(json, Fields.RC_FIELD_INTERSTITIAL_SPEEDPLAY_CELLULAR_STANDARD_TO_IMA_RATIO, AdsSpeedInterstitialStandardToImaCellular);
			AdsMultiAIImaEnabledCellular = Read(json, Fields.RC_FIELD_INTERSTITIAL_MULTIAI_CELLULAR_IMA_ENABLED, AdsMultiAIImaEnabledCellular);
			AdsMultiAIInterstitialEnabledCellular = Read(json, Fields.RC_FIELD_INTERSTITIAL_MULTIAI_CELLULAR_GOOGLE_ADS_ENABLED, AdsMultiAIInterstitialEnabledCellular);
			AdsMultiAIInterstitialTurnsPerAd = Read(json, Fields.RC_FIELD_INTERSTITIAL_MULTIAI_TURNS_PER_AD, AdsMultiAIInterstitialTurnsPerAd);
			AdsMultiAIInterstitialTurnsPerAdCellular = Read(json, Fields.RC_FIELD_INTERSTITIAL_MULTIAI_CELLULAR_TURNS_PER_AD, AdsMultiAIInterstitialTurnsPerAdCellular);
			AdsMultiAIInterstitialStandardToIma = Read(json, Fields.RC_FIELD_INTERSTITIAL_MULTIAI_STANDARD_TO_IMA_RATIO, AdsMultiAIInterstitialStandardToIma);
			AdsMultiAIInterstitialStandardToImaCellular = Read(json, Fields.RC_FIELD_INTERSTITIAL_MULTIAI_CELLULAR_STANDARD_TO_IMA_RATIO, AdsMultiAIInterstitialStandardToImaCellular);
			BestWord_Enabled = Read(json, Fields.RC_FIELD_BESTWORD_ENABLED, BestWord_Enabled);
			BestWord_RefreshTimeout = Read(json, Fields.RC_FIELD_BESTWORD_REFRESHTIMEOUT, BestWord_RefreshTimeout);
			RateAppFeatureOn = Read(json, Fields.RC_FIELD_RATE_APP_FEATURE_ON, RateAppFeatureOn);
			RateAppCooldownMinutes = Read(json, Fields.RC_FIELD_RATE_APP_FEATURE_COOLDOWN_TIME_MINUTES, RateAppCooldownMinutes);
			IsLocalNotesFeatureOn = Read(json, Fields.RC_FIELD_LOCAL_NOTES_ON, IsLocalNotesFeatureOn);
			DictionariesUpdatingFeatureEnabled = Read(json, Fields.RC_FIELD_DICTIONARIES_UPDATED_FEATURE_ENABLED, DictionariesUpdatingFeatureEnabled);
			NoAdsNewGameCreate = Read(json, Fields.RC_FIELD_NO_ADS_FOR_COINS, NoAdsNewGameCreate);
			NoAdsNewGamePrice = Read(json, Fields.RC_FIELD_NO_ADS_FOR_COINS_PRICE, NoAdsNewGamePrice);
			SunsetJsonName = Read(json, Fields.RC_FIELD_SUNSET_JSON_NAME, SunsetJsonName);
			// These overwrite the existing keys only. The three timer dictionaries always keep
			// exactly the three timer speeds, which the indexer reads here and in
			// GetTimerModeHALString rely on.
			_timerModeTimes[Speed.speedTimerFast] = Read(json, Fields.RC_FIELD_TIMER_MODE_FAST_TIME, _timerModeTimes[Speed.speedTimerFast]);
			_timerModeTimes[Speed.speedTimerFaster] = Read(json, Fields.RC_FIELD_TIMER_MODE_FASTER_TIME, _timerModeTimes[Speed.speedTimerFaster]);
			_timerModeTimes[Speed.speedTimerFastest] = Read(json, Fields.RC_FIELD_TIMER_MODE_FASTEST_TIME, _timerModeTimes[Speed.speedTimerFastest]);
			_timerModeEnabled[Speed.speedTimerFast] = Read(json, Fields.RC_FIELD_TIMER_MODE_FAST_ENABLED, _timerModeEnabled[Speed.speedTimerFast]);
			_timerModeEnabled[Speed.speedTimerFaster] = Read(json, Fields.RC_FIELD_TIMER_MODE_FASTER_ENABLED, _timerModeEnabled[Speed.speedTimerFaster]);
			_timerModeEnabled[Speed.speedTimerFastest] = Read(json, Fields.RC_FIELD_TIMER_MODE_FASTEST_ENABLED, _timerModeEnabled[Speed.speedTimerFastest]);

			// The list is replaced as a whole only when the key holds an array. Otherwise the
			// previous list stays (empty by default), and entries keep their file order.
			JSONNode periods = json[Fields.RC_FIELD_LOCAL_NOTES_PERIODS];
			if (periods != null && periods.IsArray)
			{
				LocalNotesPeriods = new List<int>();
				// Each element is read through AsInt, one entry per array element.
				foreach (JSONNode period in periods.Children)
				{
					LocalNotesPeriods.Add(period.AsInt);
				}
			}

			// The names are gathered into a new list and swapped in at the end, so a caller of
			// GetScrabbleEvents never sees a half-built array. A missing key keeps the previous
			// array.
			JSONNode events = json[Fields.RC_FIELD_SCRABBLE_EVENTS_ARRAY];
			if (events != null && events.IsArray)
			{
				List<string> names = new List<string>();
				foreach (JSONNode name in events.Children)
				{
					names.Add(name.Value);
				}
				_scrabbleEvents = names.ToArray();
			}

			// Only dictionaries whose version key is present get an entry. An absent key adds
			// nothing, so that dictionary is never compared against a server version.
			foreach (KeyValuePair<DictionariesUpdater.Dicts, string> field in _dictionaryVersionFields)
			{
				JSONNode version = json[field.Value];
				if (version != null)
				{
					// The version is read through AsInt whenever the key exists, regardless of its
					// JSON type.
					DictionaryVersionArray[field.Key] = version.AsInt;
				}
			}

			// The flag is set before the signal so that listeners reacting to NewRemoteConstants
			// already see RemoteConstantsReceived as true.
			RemoteConstantsReceived = true;
			Singleton<GameSignals>.Instance.NewRemoteConstants.Post();
		}

		/// <summary>
		/// Without the file the defaults stay, and RemoteConstantsReceived stays false.
		/// </summary>
		public void OnRequestFailed(RequestType requestType, TransmissionErrorCode code)
		{
			// The warning is written only when logging is on for this object. Either way nothing
			// else changes.
			if (this.IsLogEnabled())
			{
				this.LogWarning("RemoteConstantsManager: no remote values (" + code + "), the defaults stay");
			}
		}

		public void OnRequestCancelled(RequestType requestType)
		{
			// A cancelled request is handled like a failed one: the defaults stay and
			// RemoteConstantsReceived stays false.
			OnRequestFailed(requestType, TransmissionErrorCode.CODE_ERROR_GENERIC);
		}

		/// <summary>
		/// The value under the key, or the given one when the file has none (a missing key reads
		/// as null). The file is one flat object with the keys of Fields as names: "events" (the
		/// list) and "events.rollingDuration" could not both be nested.
		/// </summary>
		private static string Read(JSONNode json, string key, string value)
		{
			JSONNode node = json[key];
			// Reading as a string keeps any JSON value's text form, so a number or boolean under a
			// string key is still accepted.
			return node == null ? value : node.Value;
		}

		private static int Read(JSONNode json, string key, int value)
		{
			JSONNode node = json[key];
			// A key that is present but not numeric is read through AsInt and does not fall back
			// to the given value.
			return node == null ? value : node.AsInt;
		}

		private static bool Read(JSONNode json, string key, bool value)
		{
			JSONNode node = json[key];
			// Likewise a present key is read through AsBool and does not fall back to the given
			// value.
			return node == null ? value : node.AsBool;
		}

		#region ILifeCycleListener

		public void LC_OnUpdate(float dt)
		{
			// Without this pump the GET request never calls back, and the defaults stay for the
			// whole session.
			_client.OnUpdate();
		}

		public void LC_OnUpdateGUI()
		{
		}

		public void LC_OnApplicationQuit()
		{
		}

		public void LC_OnPause(bool pause)
		{
		}

		public void LC_OnFocusChanged(bool focus)
		{
		}

		public void LC_OnScreenSizeChanged(int screenWidth, int screenHeight)
		{
		}

		public void LC_OnTouch(TouchPhase touchPhase, Vector2 position, int touchID)
		{
		}

		#endregion

		#region IAdConstants

		public bool AdsEnabled { get; private set; }
		public int AdsDelayOnError { get; private set; }
		public bool AdsExtendedLogging { get; private set; }
		public int AdsBannerCycleTime { get; private set; }
		public string AdsBannerPortraitUnitId { get; private set; }
		public string AdsBannerLandscapeUnitId { get; private set; }
		public UIUtils.VerticalAlignment AdsBannerLandscapeMainMenuPosition { get; private set; }
		public UIUtils.VerticalAlignment AdsBannerPortraitMainMenuPosition { get; private set; }
		public UIUtils.VerticalAlignment AdsBannerPortraitGameBoardPosition { get; private set; }
		public UIUtils.VerticalAlignment AdsBannerLandscapeDictionaryPosition { get; private set; }
		public UIUtils.VerticalAlignment AdsBannerPortraitDictionaryPosition { get; private set; }
		public int AdsInterstitialSecondsBeforeSkip { get; private set; }
		public string AdsInterstitialUnitId { get; private set; }
		public bool AdsImaEnabled { get; private set; }
		public string AdsImaTag { get; private set; }
		public int AdsInterstitialLoadinScreenWatchdogTime { get; private set; }
		public bool AdsNormalImaEnabledCellular { get; private set; }
		public bool AdsNormalInterstitialEnabledCellular { get; private set; }
		public int AdsNormalInterstitialTurnsPerAd { get; private set; }
		public int AdsNormalInterstitialTurnsPerAdCellular { get; private set; }
		public int AdsNormalInterstitialStandardToIma { get; private set; }
		public int AdsNormalInterstitialStandardToImaCellular { get; private set; }
		public bool AdsSpeedImaEnabledCellular { get; private set; }
		public bool AdsSpeedInterstitialEnabledCellular { get; private set; }
		public int AdsSpeedInterstitialTurnsPerAd { get; private set; }
		public int AdsSpeedInterstitialTurnsPerAdCellular { get; private set; }
		public int AdsSpeedInterstitialStandardToIma { get; private set; }
		public int AdsSpeedInterstitialStandardToImaCellular { get; private set; }
		public bool AdsMultiAIImaEnabledCellular { get; private set; }
		public bool AdsMultiAIInterstitialEnabledCellular { get; private set; }
		public int AdsMultiAIInterstitialTurnsPerAd { get; private set; }
		public int AdsMultiAIInterstitialTurnsPerAdCellular { get; private set; }
		public int AdsMultiAIInterstitialStandardToIma { get; private set; }
		public int AdsMultiAIInterstitialStandardToImaCellular { get; private set; }

		#endregion
	}
}
