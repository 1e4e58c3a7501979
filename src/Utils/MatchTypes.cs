namespace Utils
{
	/// <summary>
	/// Default refresh delays and page sizes of the match server client
	/// </summary>
	public enum DefaultMayhemClientDefine
	{
		/// <summary>
		/// Times are in milliseconds: 30000 is 30 seconds and 120000 is two minutes.
		/// </summary>
		refreshChatTimeMs = 30000,
		refreshPlayTimeMs = 30000,
		RefreshPlayOnMyTurnTimeMs = 60000,
		refreshRecentMatchListTimeMs = 120000,
		refreshMyTurnMatchListTimeMs = 15000,
		/// <summary>
		/// From here the values are counts per request, not times.
		/// </summary>
		matchPerFilterRecent = 25,
		matchPerFilterMyTurn = 10,
		matchPerFilterCompleted = 10,
		userPerGetUserInfo = 25,
	}

	/// <summary>
	/// Filters of the match lists
	/// </summary>
	public enum MatchFilter
	{
		matchFilterRecent = 0,
		matchFilterMyTurn = 1,
		matchFilterCompleted = 2,
	}

	/// <summary>
	/// Kind of match being played
	/// </summary>
	public enum MatchMode
	{
		gameModeInvalid = -1,
		/// <summary>
		/// Start and End markers alias real modes, so ranges are inclusive: offline is 0 to 2 and
		/// online is 3 to 5. Enum.ToString on an aliased value may return either name.
		/// </summary>
		gameModeOfflineStart = 0,
		gameModeVsAI = 0,
		gameModePassAndPlay = 1,
		gameModePeer2Peer = 2,
		gameModeOfflineEnd = 2,
		gameModeOnlineStart = 3,
		gameModeOnlineGuest = 3,
		gameModeOnlineOrigin = 4,
		gameModeOnlineFacebook = 5,
		gameModeOnlineEnd = 5,
		/// <summary>
		/// Value 6 lies outside both the offline and online ranges, so range checks on the markers
		/// treat it as neither.
		/// </summary>
		gameModeMasterEdition = 6,
		gameModeCount = 7,
		gameOnlineModeCount = 2,
		/// <summary>
		/// Other names of the modes above. Range checks use them as bounds: Local to PassAndPlay
		/// is offline, Mayhem to RandomMaster and ByEmail to RealTime are the online range, and
		/// MasterOnline to MasterEdition are the modes whose exchanges are not refilled from the bag.
		/// </summary>
		gameModeSoloVsHAL = gameModeVsAI,
		gameModeCPU = gameModeVsAI,
		gameModeLocal = gameModeOfflineStart,
		gameModeOnline = gameModeOnlineGuest,
		gameModeOnlineMayhem = gameModeOnlineStart,
		gameModeOnlineRandomMaster = gameModeOnlineEnd,
		gameModeOnlineBuddyListNewGame = gameModeOnlineEnd,
		gameModeByEmail = gameModeOnlineStart,
		gameModeRealTime = gameModeOnlineEnd,
		gameModeMasterOnline = gameModeOnlineStart,
		/// <summary>
		/// Teacher and tutorial matches read their end from the stored completion status; they
		/// lie outside every range above.
		/// </summary>
		gameModeTeacher = 8,
		gameModeTutorial = 9,
	}

	/// <summary>
	/// Rules chosen when setting up a match
	/// </summary>
	public enum MatchSetupMode
	{
		setupClassic = 0,
		/// <summary>
		/// The setup of a match started without choosing one: classic rules.
		/// </summary>
		defaultMatchSetup = setupClassic,
		setup75Points = 1,
		setup150Points = 2,
		setup8Round = 3,
		setup12Round = 4,
		/// <summary>
		/// Equals the number of setup modes above; keep it last when adding modes.
		/// </summary>
		gameSetupModeCount = 5,
	}

	/// <summary>
	/// Called while waiting; returns true when the wait is over
	/// </summary>
	public delegate bool WaitingStateUpdateAction();
}
