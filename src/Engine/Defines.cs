using UnityEngine;

namespace Engine
{
    /// <summary>
    /// Precomputed bonuses.
    /// </summary>
    public static class BonusDefines
	{
        /// <summary>
        /// Playing 7 tiles, the full rack size, earns 50 points on top of the word score.
        /// </summary>
        public const int				BINGO_PLAYING_TILES_COUNT	= 7;
        public const int				BINGO_POINTS_BONUS			= 50;

        /// <summary>
        /// Letter multipliers scale one tile, word multipliers the word total: a 4-point tile on a
        /// triple-letter square counts 4 × 3 = 12.
        /// </summary>
        public const int				DOUBLE_LETTER_MULTIPLIER	= 2;
        public const int				TRIPLE_LETTER_MULTIPLIER	= 3;
        public const int				DOUBLE_WORD_MULTIPLIER		= 2;
        public const int				TRIPLE_WORD_MULTIPLIER		= 3;
    }
    
    /// <summary>
    /// End game conditions.
    /// To be kept in sync with DZ ScrabbleErrorList class
    /// </summary>
    public enum EndGameCondition
	{
        /// <summary>
        /// Values run 0..8 in declaration order; new conditions go before notEnded, which must stay
        /// last.
        /// </summary>
        clearedRack,			// both players passes twice and a player clears his rack
        scorelessPlays,			// last 6 turns have been scoreless
        resigned,				// player resigned the game manually
        forcedResign,			// game was resigned due to opponent AFK
		roundsReached,			// max rounds limit has been reached
		pointsReached,			// score limit has been reached
		resignTurbo,			// player resigned the game manually, TURBO MODE
        timeUp,					// round time is up
		notEnded				// game is not yet ended. must be the last in the enum
    }
	
	/// <summary>
	/// Engine definitions which are not game specific.
	/// </summary>
	public static class EngineDefines
	{
		public const int MAX_PLAYERS = 4;
		/// <summary>
		/// Matches the scorelessPlays condition of six scoreless turns.
		/// </summary>
		public const int SCORELESS_TURNS_END_GAME_COUNT = 6;
		/// <summary>
		/// Same as the full rack size, 7.
		/// </summary>
		public const int MIN_BAG_SIZE_TO_EXCHANGE = 7;
		/// <summary>
		/// Score and round limits offered at setup, the counterparts of pointsReached and
		/// roundsReached.
		/// </summary>
		public const int SETUP_75_POINTS_SCORE_LIMIT = 75;
		public const int SETUP_150_POINTS_SCORE_LIMIT = 150;
		public const int SETUP_8_ROUNDS_LIMIT = 8;
		public const int SETUP_12_ROUNDS_LIMIT = 12;
	};
}
