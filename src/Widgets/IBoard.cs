namespace Widgets
{
	/// <summary>
	/// Size of the board grid drawn by the board widget, the engine's board size.
	/// </summary>
	public interface IBoard
	{
		const int BOARD_COLUMN_COUNT = Elements.LangGlobals.BoardSize;
		const int BOARD_ROW_COUNT = Elements.LangGlobals.BoardSize;
	}
}
