using UnityEngine;

namespace Widgets
{
	/// <summary>
	/// Tile counterpart of IBoardStyle. Every getter takes an optional cell size and returns draw
	/// info against the shared Texture.
	/// </summary>
	public interface ITileStyle
	{
		/// <summary>
		/// Gets the common texture for all the tile elements.
		/// </summary>
		Texture2D Texture
		{
			get;
		}

		TileElementDrawInfo GetTileElementDrawInfo(TileElementKind kind, int index, Vector2? cellSize = null);

		TileElementDrawInfo GetBackgroundDrawInfo(TileBackgroundType type, Vector2? cellSize = null);

		TileElementDrawInfo GetScoreDrawInfo(int score, Vector2? cellSize = null);

		TileElementDrawInfo GetLetterDrawInfo(char letter, bool isJoker, Vector2? cellSize = null);
	}
}
