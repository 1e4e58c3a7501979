using Elements;

namespace AI
{
  //---------------------------------------
  /// <summary>
  /// Board sizes used by the computer player.
  /// </summary>
  public static class BoardDefines
  {
    /// <summary>
    /// Squares per side of the board.
    /// </summary>
    public const int kBoardDimension = LangGlobals.BoardSize;
  }
}
