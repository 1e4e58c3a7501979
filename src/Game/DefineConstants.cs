namespace Game
{
	/// <summary>
	/// The build's flavour: the free, Calvirel-brand Android build for Google Play, released live.
	/// </summary>
	public static class DefineConstants
	{
		public static readonly bool IsAutomationMode = false;

		public static readonly bool IsFree = true;

		public static readonly bool IsPaid = false;

		public static readonly bool IsCalvirel = true;

		public static readonly bool IsRalrelia = false;

		public static readonly bool IsAndroid = true;

		public static readonly bool IsIOS = false;

		public static readonly bool IsGooglePlay = true;

		public static readonly bool IsAmazon = false;

		public static readonly bool IsLive = true;

		/// <summary>
		/// Debug switches that make the bag draws and the computer player's choices repeatable; off
		/// in release builds.
		/// </summary>
		public static readonly bool AIRandomDisabled = false;

		public static readonly bool NoValidWordRackEnabled = false;

		/// <summary>
		/// The major part of the build's version, 5.20.0.508.
		/// </summary>
		public const int APP_MAJOR_VERSION = 5;

		/// <summary>
		/// A move must score at least this much to count as a new best word.
		/// </summary>
		public const int BEST_WORD_SCORE_TRESHOLD = 40;

		/// <summary>
		/// How often the recent and completed match lists, and the my-turn list, are refreshed.
		/// </summary>
		public const int REFRESH_MATCH_LIST_TIME_MS = (int) Utils.DefaultMayhemClientDefine.refreshRecentMatchListTimeMs;

		public const int REFRESH_MY_TURN_MATCH_LIST_TIME_MS = (int) Utils.DefaultMayhemClientDefine.refreshMyTurnMatchListTimeMs;

		/// <summary>
		/// The app link sent with a Facebook invitation.
		/// </summary>
		public const string GetFBMELink = "https://applink.example/invite";
	}
}
