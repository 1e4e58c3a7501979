/*
 * Read-only board lookups by tile id or position.
 */
using UnityEngine;
using Utils;

namespace Elements
{
	public interface IBoardProxy
	{
		Point GetPosition(int tileId);
		ITileProxy GetTileProxy(Point position);
		IBoardSquareProxy GetBoardSquareProxy(Point position);
		
		bool HasTileAt(Point position);
	}
}
