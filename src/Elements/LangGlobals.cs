namespace Elements
{
	/// <summary>
	/// Sizes shared by every language.
	/// </summary>
	public static class LangGlobals
	{
		/// <summary>
		/// Squares per side of the square board.
		/// </summary>
		public const int BoardSize = Defines.COLUMN_COUNT;
	}
}
