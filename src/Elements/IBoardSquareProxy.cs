/*
 * Read-only view of one board square and its tile.
 */
namespace Elements
{
	public interface IBoardSquareProxy
	{
		int Column { get; }
		int Row { get; }
		SquareType Type { get; }
	
		ITileProxy TileProxy { get; }
	}
}
