/*
 * Holds the network constants and converts the Speed, Access and match-filter enums to and from
 * the server's string tokens. Conversions to text return an empty string for unlisted values, and
 * conversions from text fall back to a default instead of failing.
 */
using cyteria.bellevo.framework;

namespace Network
{
	public static class NetworkDefines
	{
		public const string SYNERGY_APPLICATION_NAME = "synergy";

		public const string FACEBOOK_APPLICATION_NAME = "facebook";

		public const string MAYHEM_APPLICATION_NAME = "mayhem";

		public const string MAYHEM_SYNERGY_AUTH_METHOD = "synergy";

		public const string MAYHEM_FACEBOOK_AUTH_METHOD = "facebook_oauth";

		public const string ANONYMOUS_MAYHEM_AUTH_METHOD = "synergy_device";

		/// <summary>
		/// Equal to 15 seconds.
		/// </summary>
		public const int NETWORKING_DEFAULT_TIMEOUT_MILLISECONDS = 15000;

		public const int SUGGESTED_FRIENDS_COUNT = 4;

		/// <summary>
		/// Any Speed value not listed gives an empty string.
		/// </summary>
		public static string GetSpeedString(Speed speed)
		{
			switch (speed)
			{
			case Speed.speedSlow:
				return "SLOW";
			case Speed.speedMedium:
				return "MEDIUM";
			case Speed.speedFast:
				return "FAST";
			case Speed.speedTurbo:
				return "TURBO";
			case Speed.speedTimerFast:
				return "TIMER_FAST";
			case Speed.speedTimerFaster:
				return "TIMER_FASTER";
			case Speed.speedTimerFastest:
				return "TIMER_FASTEST";
			default:
				return string.Empty;
			}
		}

		/// <summary>
		/// Uses exact, case-sensitive Equals, and strings other than the seven tokens fall back to
		/// speedFast; a null argument throws because Equals is called on it.
		/// </summary>
		public static Speed GetSpeedFromString(string speedString)
		{
			if (speedString.Equals("SLOW"))
			{
				return Speed.speedFast;
			}
			if (speedString.Equals("MEDIUM"))
			{
				return Speed.speedFast;
			}
			if (speedString.Equals("FAST"))
			{
				return Speed.speedFast;
			}
			if (speedString.Equals("TURBO"))
			{
				return Speed.speedTurbo;
			}
			if (speedString.Equals("TIMER_FAST"))
			{
				return Speed.speedTimerFast;
			}
			if (speedString.Equals("TIMER_FASTER"))
			{
				return Speed.speedTimerFaster;
			}
			if (speedString.Equals("TIMER_FASTEST"))
			{
				return Speed.speedTimerFastest;
			}
			return Speed.speedFast;
		}

		public static string GetAccessString(Access access)
		{
			switch (access)
			{
			case Access.accessPrivate:
				return "PRIVATE";
			case Access.accessPublic:
				return "PUBLIC";
			default:
				return string.Empty;
			}
		}

		/// <summary>
		/// Only an exact "PRIVATE" gives accessPrivate; anything else, e.g. "private" or "", gives
		/// accessPublic.
		/// </summary>
		public static Access GetAccessFromString(string accessString)
		{
			if (accessString.Equals("PRIVATE"))
			{
				return Access.accessPrivate;
			}
			return Access.accessPublic;
		}

		/// <summary>
		/// The my-turn filter maps to FILTER_RECENT_USER_TURN and the completed filter to
		/// FILTER_NONPLAYABLE; other values give an empty string.
		/// </summary>
		public static string GetMatchFilterString(Utils.MatchFilter filter)
		{
			switch (filter)
			{
			case Utils.MatchFilter.matchFilterRecent:
				return "FILTER_RECENT";
			case Utils.MatchFilter.matchFilterMyTurn:
				return "FILTER_RECENT_USER_TURN";
			case Utils.MatchFilter.matchFilterCompleted:
				return "FILTER_NONPLAYABLE";
			default:
				return string.Empty;
			}
		}
	}
}
