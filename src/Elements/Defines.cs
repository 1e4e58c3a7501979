/*
 * Fixed sizes: a 15 by 15 board with its center at index 7, racks of seven tiles, and at most 9999
 * points a turn.
 */
using UnityEngine;

namespace Elements
{
	/// <summary>
	/// Various definitions.
	/// </summary>
    public static class Defines
	{
		public const int COLUMN_COUNT = 15;
		public const int ROW_COUNT = 15;
			
		public const int BOARD_CENTER_COLUMN = 7;
		public const int BOARD_CENTER_ROW = 7;
		
		public const int MAX_RACK_SIZE = 7;
		public const int MAX_WORD_LENGTH = 15;
		public const int MAX_NEWLY_FORMED_WORDS = 8;
		public const int MAX_POINTS_TURN = 9999;		
	};
}
