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
	}
}
