/*
 * Holds static flags for whether the Masters edition is active and whether this copy was paid
 * before, and reports the enabled logging categories.
 */
namespace Game
{
	public static class CurrentDefines
	{
		private static bool _masterEdition = false;

		public static bool IsInMastersEdition
		{
			get { return _masterEdition; }
			set{ _masterEdition = value;}
		}

		public static bool WasThisPaidVersionBefore { get; set; }

	}
	
	public static class LoggingDefines
	{
		public static LoggingCategory GetLoggingCategories()
		{
			// Only the obligatory category is returned, so other logging categories stay off.
			return LoggingCategory.Obligatory;
		}
	}
}
