/*
 * Central table of the string keys used to read settings from the remote configuration, with one
 * const per setting. Most keys are grouped by dotted prefixes such as ads.banner. or
 * timermodes.fast., and a few are bare words with no prefix. Nothing here reads or validates
 * values. The table keeps key spellings in one place, so callers refer to constants instead of
 * literals.
 */
namespace RemoteConstants
{
	/// <summary>
	/// Each string is const, so it is copied into calling assemblies at compile time, and a changed
	/// key only takes effect where callers are rebuilt.
	/// </summary>
	public static class Fields
	{

		public const string RC_FIELD_ARUBA_VERSIONS_ENABLED = "aruba.VersionsEnabled";

		public const string RC_FIELD_ARUBA_USE_CONSTANTS = "aruba.UseConstants";
		public const string RC_FIELD_ARUBA_DELAY_ON_ERROR = "aruba.DelayOnError";
		public const string RC_FIELD_ARUBA_DESTINATION_ID = "aruba.DestinationID";
		public const string RC_FIELD_ARUBA_RC_UPDATE_TIMEOUT = "aruba.RCUpdateTimeout";
		public const string RC_FIELD_ARUBA_SESSION_EXPIRATION = "aruba.SessionExpireTimeout";
		/// <summary>
		/// These two constants carry ARUBA in their names, but their keys live under ad.choices.,
		/// not aruba.; of the three ad-choices keys, only the next one uses the aruba. prefix. Go
		/// by the string when matching remote data.
		/// </summary>
		public const string RC_FIELD_ARUBA_AD_CHOICES_ON = "ad.choices.on";
		public const string RC_FIELD_ARUBA_AD_CHOICES_INTERVALS = "ad.choices.intervals";
		public const string RC_FIELD_ARUBA_AD_CHOICES_INTERSTITIAL = "aruba.Ads.Interstitial";

		/// <summary>
		/// Global ad switches that sit one level above the per-format groups that follow: banner,
		/// interstitial and native.
		/// </summary>
		public const string RC_FIELD_ADS_ENABLED = "ads.AdsEnabled";
		public const string RC_FIELD_ADS_DELAYONERROR = "ads.AdDelayOnServerErrorTime";
		public const string RC_FIELD_ADS_EXTENDEDLOGGING = "ads.ExtendedLogging";

		/// <summary>
		/// Banner settings: one cycle time, a unit ID for each orientation, and position keys built
		/// from a screen plus an orientation, for example mainMenuLandscape.
		/// </summary>
		public const string RC_FIELD_BANNER_AD_CYCLE_TIME = "ads.banner.AdCycleTime";
		public const string RC_FIELD_BANNER_PORTRAIT_UNIT_ID = "ads.banner.PortraitUnitID";
		public const string RC_FIELD_BANNER_LANDSCAPE_UNIT_ID = "ads.banner.LandscapeUnitID";
		public const string RC_FIELD_BANNER_LANDSCAPE_MAIN_MENU_POSITION = "ads.banner.position.mainMenuLandscape";
		public const string RC_FIELD_BANNER_PORTRAIT_MAIN_MENU_POSITION = "ads.banner.position.mainMenuPortrait";
		public const string RC_FIELD_BANNER_PORTRAIT_GAME_BOARD_POSITION = "ads.banner.position.gameBoardPortrait";
		public const string RC_FIELD_BANNER_LANDSCAPE_DICTIONARY_POSITION = "ads.banner.position.dictionaryLandscape";
		public const string RC_FIELD_BANNER_PORTRAIT_DICTIONARY_POSITION = "ads.banner.position.dictionaryPortrait";

		/// <summary>
		/// Interstitial settings shared by every play mode, ahead of the per-mode groups.
		/// </summary>
		public const string RC_FIELD_INTERSTITIAL_SECONDS_BEFORE_SKIP = "ads.interstitial.SecondsBeforeSkipAllowed";
		public const string RC_FIELD_INTERSTITIAL_IMA_TAG = "ads.interstitial.IMA_Tag";
		public const string RC_FIELD_INTERSTITIAL_GOOGLE_ADS_UNIT_ID = "ads.interstitial.UnitID";
		public const string RC_FIELD_INTERSTITIAL_IMA_ENABLED = "ads.interstitial.IMAEnabled";
		public const string RC_FIELD_INTERSTITIAL_LOADING_SCREEN_WATCHDOG_TIME = "ads.interstitial.LoadingScreenWatchDogTime";

		/// <summary>
		/// The normal, speedplay and multiai groups each define the same six suffixes and differ
		/// only in the middle segment: IMAOverCellular, StandardOverCellular, TurnsPerAd,
		/// TurnsPerAdCellular, StandardToIMARatio and StandardToIMARatioCellular. A new mode needs
		/// all six, with its segment changed in every one.
		/// </summary>
		public const string RC_FIELD_INTERSTITIAL_NORMAL_CELLULAR_IMA_ENABLED = "ads.interstitial.normal.IMAOverCellular";
		public const string RC_FIELD_INTERSTITIAL_NORMAL_CELLULAR_GOOGLE_ADS_ENABLED = "ads.interstitial.normal.StandardOverCellular";
		public const string RC_FIELD_INTERSTITIAL_NORMAL_TURNS_PER_AD = "ads.interstitial.normal.TurnsPerAd";
		public const string RC_FIELD_INTERSTITIAL_NORMAL_CELLULAR_TURNS_PER_AD = "ads.interstitial.normal.TurnsPerAdCellular";
		public const string RC_FIELD_INTERSTITIAL_NORMAL_STANDARD_TO_IMA_RATIO = "ads.interstitial.normal.StandardToIMARatio";
		public const string RC_FIELD_INTERSTITIAL_NORMAL_CELLULAR_STANDARD_TO_IMA_RATIO = "ads.interstitial.normal.StandardToIMARatioCellular";

		/// <summary>
		/// The same six suffixes as the normal group, under the speedplay segment.
		/// </summary>
		public const string RC_FIELD_INTERSTITIAL_SPEEDPLAY_CELLULAR_IMA_ENABLED = "ads.interstitial.speedplay.IMAOverCellular";
		public const string RC_FIELD_INTERSTITIAL_SPEEDPLAY_CELLULAR_GOOGLE_ADS_ENABLED = "ads.interstitial.speedplay.StandardOverCellular";
		public const string RC_FIELD_INTERSTITIAL_SPEEDPLAY_TURNS_PER_AD = "ads.interstitial.speedplay.TurnsPerAd";
		public const string RC_FIELD_INTERSTITIAL_SPEEDPLAY_CELLULAR_TURNS_PER_AD = "ads.interstitial.speedplay.TurnsPerAdCellular";
		public const string RC_FIELD_INTERSTITIAL_SPEEDPLAY_STANDARD_TO_IMA_RATIO = "ads.interstitial.speedplay.StandardToIMARatio";
		public const string RC_FIELD_INTERSTITIAL_SPEEDPLAY_CELLULAR_STANDARD_TO_IMA_RATIO = "ads.interstitial.speedplay.StandardToIMARatioCellular";

		/// <summary>
		/// The same six suffixes again, under the multiai segment.
		/// </summary>
		public const string RC_FIELD_INTERSTITIAL_MULTIAI_CELLULAR_IMA_ENABLED = "ads.interstitial.multiai.IMAOverCellular";
		public const string RC_FIELD_INTERSTITIAL_MULTIAI_CELLULAR_GOOGLE_ADS_ENABLED = "ads.interstitial.multiai.StandardOverCellular";
		public const string RC_FIELD_INTERSTITIAL_MULTIAI_TURNS_PER_AD = "ads.interstitial.multiai.TurnsPerAd";
		public const string RC_FIELD_INTERSTITIAL_MULTIAI_CELLULAR_TURNS_PER_AD = "ads.interstitial.multiai.TurnsPerAdCellular";
		public const string RC_FIELD_INTERSTITIAL_MULTIAI_STANDARD_TO_IMA_RATIO = "ads.interstitial.multiai.StandardToIMARatio";
		public const string RC_FIELD_INTERSTITIAL_MULTIAI_CELLULAR_STANDARD_TO_IMA_RATIO = "ads.interstitial.multiai.StandardToIMARatioCellular";

		/// <summary>
		/// Sunset message switch, its display cap and the name of the JSON it uses.
		/// </summary>
		public const string RC_FIELD_SUNSET_MESSAGE_ON = "sunset.messageActive";
		public const string RC_FIELD_SUNSET_MESSAGE_CAP = "sunset.messageCap";
		public const string RC_FIELD_SUNSET_JSON_NAME = "sunset.jsonName";

		/// <summary>
		/// The native ad keys follow the banner layout: an on switch, a cycle time and one unit ID
		/// for each orientation.
		/// </summary>
		public const string RC_FIELD_FACEBOOKNATIVE_ENABLED = "ads.FacebookNative.Enabled";
		public const string RC_FIELD_FACEBOOKNATIVE_AD_CYCLE_TIME = "ads.FacebookNative.AdCycleTime";
		public const string RC_FIELD_FACEBOOKNATIVE_PORTRAIT_UNIT_ID = "ads.FacebookNative.PortraitUnitID";
		public const string RC_FIELD_FACEBOOKNATIVE_LANDSCAPE_UNIT_ID = "ads.FacebookNative.LandscapeUnitID";


		/// <summary>
		/// Unprefixed keys: a force-update flag, refresh intervals and page sizes. Some constant
		/// names differ from their keys: REFRESH_PLAY_ON_MY_MOVE maps to RefreshPlayOnMyTurn, and
		/// MATCH_RECENT_PAGE_SIZE maps to GetMatchRecentPageSize.
		/// </summary>
		public const string RC_FIELD_FORCE_UPDATE = "ForceUpdate";
		public const string RC_FIELD_REFRESH_PLAY = "RefreshPlay";
		public const string RC_FIELD_REFRESH_PLAY_ON_MY_MOVE = "RefreshPlayOnMyTurn";
		public const string RC_FIELD_REFRESH_TURNS_MATCHES = "RefreshTurnsTimeout";
		public const string RC_FIELD_REFRESH_RECENT_MATCHES = "RefreshRecentMatchesTimeout";
		public const string RC_FIELD_GET_MATCH_MY_TURN_PAGE_SIZE = "GetMatchMyTurnPageSize";
		public const string RC_FIELD_MATCH_RECENT_PAGE_SIZE = "GetMatchRecentPageSize";
		public const string RC_FIELD_GET_USER_LIST_PAGE_SIZE = "GetUserListPageSize";
		public const string RC_FIELD_GET_MATCH_COMPLETED_PAGE_SIZE = "GetMatchCompletedPageSize";
		public const string RC_FIELD_REFRESH_CHAT = "RefreshChat";

		/// <summary>
		/// Three timer tiers (fast, faster and fastest), each with a value, an enabled and a halid
		/// key. The tier names match Speed's speedTimerFast, speedTimerFaster and
		/// speedTimerFastest.
		/// </summary>
		public const string RC_FIELD_TIMER_MODE_FAST_TIME = "timermodes.fast.value";
		public const string RC_FIELD_TIMER_MODE_FAST_ENABLED = "timermodes.fast.enabled";
		public const string RC_FIELD_TIMER_MODE_FAST_HAL_ID = "timermodes.fast.halid";

		public const string RC_FIELD_TIMER_MODE_FASTER_TIME = "timermodes.faster.value";
		public const string RC_FIELD_TIMER_MODE_FASTER_ENABLED = "timermodes.faster.enabled";
		public const string RC_FIELD_TIMER_MODE_FASTER_HAL_ID = "timermodes.faster.halid";

		public const string RC_FIELD_TIMER_MODE_FASTEST_TIME = "timermodes.fastest.value";
		public const string RC_FIELD_TIMER_MODE_FASTEST_ENABLED = "timermodes.fastest.enabled";
		public const string RC_FIELD_TIMER_MODE_FASTEST_HAL_ID = "timermodes.fastest.halid";

		/// <summary>
		/// This key is distinct from the bare events key further down, even though both strings
		/// start with events.
		/// </summary>
		public const string RC_FIELD_EVENT_ROLLING_EVENT_DURATION = "events.rollingDuration";

		/// <summary>
		/// A separate string from the ForceUpdate key above, so the two are distinct entries.
		/// </summary>
		public const string RC_FIELD_FORCED_UPDATE_VERSION = "update.forcedVersion";

		/// <summary>
		/// Rate-the-app keys: a master switch, one switch for each placement (no turns to play,
		/// sharing, end of game, bingo and intervals), and a filtering switch. The group also holds
		/// the interval values, a cooldown whose constant name gives its unit as minutes, and a
		/// contact-support switch.
		/// </summary>
		public const string RC_FIELD_RATE_APP_FEATURE_ON = "rateus.5.1.on";
		public const string RC_FIELD_RATE_APP_NO_TURNS_TO_PLAY_PLACEMENT_ON = "rateus.noturnstoplay.on";
		public const string RC_FIELD_RATE_APP_SHARING_PLACEMENT_ON = "rateus.sharing.on";
		public const string RC_FIELD_RATE_APP_END_OF_GAME_PLACEMENT_ON = "rateus.endofgame.on";
		public const string RC_FIELD_RATE_APP_BINGO_PLACEMENT_ON = "rateus.bingo.on";
		public const string RC_FIELD_RATE_APP_FILTERING_ON = "rateus.filtering.on";
		public const string RC_FIELD_RATE_APP_INTERVALS_PLACEMENT_ON = "rateus.intervals.on";
		public const string RC_FIELD_RATE_APP_INTERVALS_VALUES = "rateus.intervals.values";
		public const string RC_FIELD_RATE_APP_FEATURE_COOLDOWN_TIME_MINUTES = "rateus.onceperminutes";
		public const string RC_FIELD_RATE_APP_CONTACTSUPPORT_ON = "rateus.contactsupport.on";

		/// <summary>
		/// Bare version keys for the catalog and the worlds data.
		/// </summary>
		public const string RC_FIELD_CATALOG_VERSION = "CatalogVersion";
		public const string RC_FIELD_WORLDS_VERSION = "WorldsVersion";

		/// <summary>
		/// dictionary.version is a key of its own and also the text prefix of the per-language keys
		/// below. Those end in a language or word-list code such as en.twl or de.
		/// </summary>
		public const string RC_FIELD_DICTIONARIES_VERSION = "dictionary.version";
		public const string RC_FIELD_DICTIONARIES_UPDATED_FEATURE_ENABLED = "dictionary.updates.enabled";
		public const string RC_FIELD_DICTIONARY_VERSION_EN_COLLINS = "dictionary.version.en.csw";
		public const string RC_FIELD_DICTIONARY_VERSION_EN_MERRIAM_WEBSTER = "dictionary.version.en.mw";
		public const string RC_FIELD_DICTIONARY_VERSION_EN_TWL = "dictionary.version.en.twl";
		public const string RC_FIELD_DICTIONARY_VERSION_DE = "dictionary.version.de";
		public const string RC_FIELD_DICTIONARY_VERSION_FR = "dictionary.version.fr";
		public const string RC_FIELD_DICTIONARY_VERSION_IT = "dictionary.version.it";
		public const string RC_FIELD_DICTIONARY_VERSION_PT = "dictionary.version.pt";
		public const string RC_FIELD_DICTIONARY_VERSION_SP = "dictionary.version.sp";

		/// <summary>
		/// Update interstitial keys: a show switch, image URL, update link, closable flag and
		/// period. The last key is update.version, although its constant name speaks of the minimal
		/// version for not showing the interstitial.
		/// </summary>
		public const string RC_FIELD_UPDATE_INTERSTITIAL_SHOW = "update.interstitial.show";
		public const string RC_FIELD_UPDATE_INTERSTITIAL_IMAGE_URL = "update.interstitial.imageURL";
		public const string RC_FIELD_UPDATE_INTERSTITIAL_UPDATE_LINK = "update.interstitial.updatelink";
		public const string RC_FIELD_UPDATE_INTERSTITIAL_CLOSABLE = "update.interstitial.closable";
		public const string RC_FIELD_UPDATE_INTERSTITIAL_PERIOD = "update.interstitial.period";
		public const string RC_FIELD_UPDATE_MINIMAL_VERSION_NOT_TO_SHOW_INTERSTITIAL = "update.version";

		/// <summary>
		/// Local notification switch plus a periods value.
		/// </summary>
		public const string RC_FIELD_LOCAL_NOTES_ON = "notifications.local.enabled";
		public const string RC_FIELD_LOCAL_NOTES_PERIODS = "notifications.local.periods";

		/// <summary>
		/// The newgame option for removing ads with coins: a switch and its price.
		/// </summary>
		public const string RC_FIELD_NO_ADS_FOR_COINS = "noadsforcoins.newgame.on";
		public const string RC_FIELD_NO_ADS_FOR_COINS_PRICE = "noadsforcoins.newgame.price";

		/// <summary>
		/// The tesla group: an enable switch, a link, tpgid and tpkey.
		/// </summary>
		public const string RC_FIELD_TESLA_LINK_ENABLED = "tesla.enabled";
		public const string RC_FIELD_TESLA_LINK = "tesla.link";
		public const string RC_FIELD_TESLA_TPGID = "tesla.tpgid";
		public const string RC_FIELD_TESLA_TPKEY = "tesla.tpkey";

		public const string RC_FIELD_HELP_LINK = "help.link";

		public const string RC_FIELD_SHOW_PN_IN_GAME = "pushnotes.inactivegame.on";

		/// <summary>
		/// Best-word feature switch and its refresh timeout.
		/// </summary>
		public const string RC_FIELD_BESTWORD_ENABLED = "nsd2016.bestword.on";
		public const string RC_FIELD_BESTWORD_REFRESHTIMEOUT = "nsd2016.bestword.refreshtimeout";

		/// <summary>
		/// The bare events key, which its constant name calls an array.
		/// </summary>
		public const string RC_FIELD_SCRABBLE_EVENTS_ARRAY = "events";


		/// <summary>
		/// Refresh delay for the nimble manager.
		/// </summary>
		public const string RC_FIELD_NIMBLEMGR_REFRESH_DELAY = "nimble.manager.refreshdelay";
	}

}
