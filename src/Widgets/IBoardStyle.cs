using System.Collections.Generic;
using cyteria.bellevo.framework;
using UI;
using UnityEngine;
using Utils;

namespace Widgets
{
	/// <summary>
	/// Standard is 0 and is therefore the default value of an unset field.
	/// </summary>
	public enum TileBackgroundType
	{
		Standard,
		Lighter,
		Highlighted,
		Teacher,
		InvalidPlay
	}

	/// <summary>
	/// Unknown is 0, so an unset field of this type reads as Unknown.
	/// </summary>
	public enum AvatarElementKind
	{
		Unknown,
		Background,
		Letter,
	}

	/// <summary>
	/// Unknown is 0 and is the default; the real kinds start at 1.
	/// </summary>
	public enum TileElementKind
	{
		Unknown,
		Background,
		Letter,
		Joker,
		Score,
	}

	public enum TilePlacementType
	{
		Manual,
		Auto,
		ReturnBack,
	}

	/// <summary>
	/// Possible states of a rack tile.
	/// </summary>
	public enum TileState
	{
		/// <summary>
		/// Invalid is -1, so InBag is 0. A default-initialized TileState therefore reads as InBag,
		/// not Invalid.
		/// </summary>
		Invalid = -1,
		InBag,
		OnRack,
		Moving,
		OnBoardJustPlayed,
		OnBoardPastMove,
		OnBoardTeacherGood,
		OnboardTeacherBad,
		OnboardGhost,
		InExchange,
	}

	/// <summary>
	/// Board drawing contract for the background, per-square cells, arrows and the defaced overlay.
	/// Optional sizes default to null, so callers may omit them.
	/// </summary>
	public interface IBoardStyle
	{
		/// <summary>
		/// Gets the common texture for all the cells.
		/// </summary>
		/// <value>The common texture.</value>
		Texture2D Texture
		{
			get;
		}

		/// <summary>
		/// Gets the drawing information for a back cell of the specified type.
		/// </summary>
		/// <returns>Cell drawing information.</returns>
		/// <param name="language">The player language.</param>
		/// <param name="type">Column type.</param>
		/// <param name="cellSize">Cell size in pixels.</param>
		List<KeyValuePair<int, BoardElementDrawInfo>> GetCellDrawInfo(LangID language, Elements.SquareType type, Vector2? cellSize = null);
		/// <summary>
		/// Returns drawing information for the board background.
		/// </summary>
		/// <returns>The background draw info.</returns>
		BoardElementDrawInfo GetBackgroundDrawInfo(Vector2? boardSize = null);
		/// <summary>
		/// Gets the drawing information for a gradient layered over the board when it is defaced/defaulted.
		/// </summary>
		/// <returns>The gradient draw info.</returns>
		BoardElementDrawInfo GetGradientDrawInfo();
		/// <summary>
		/// Gets the drawing information for an arrow on the board.
		/// </summary>
		/// <returns>Arrow drawing information.</returns>
		/// <param name="type">Arrow type.</param>
		/// <param name="cellSize">Cell size in pixels.</param>
		BoardArrowDrawInfo GetArrowDrawInfo(Elements.SquareType type, Vector2? cellSize = null);
	}
}
