using System;
using Dictionary;
using Elements;
using AI;

namespace Engine
{	
	#region enums
	
	/// <summary>
	/// Player types.
    /// </summary>
    public enum PlayerType
	{
        /// <summary>
        /// playerTypeNone is 0, the value of an unset PlayerType.
        /// </summary>
        playerTypeNone,
        playerTypeLocal,
        /// <summary>
        /// AI levels span playerTypeAIStart (2) to playerTypeAIEnd (6) inclusive; an added level
        /// shifts playerTypeRemote (7) and all meDifficulty values, and one added after Expert also
        /// needs playerTypeAIEnd moved.
        /// </summary>
        playerTypeAIStart,
        playerTypeAIeasy = playerTypeAIStart,
        playerTypeAImedium,
        playerTypeAIskilled,
		playerTypeAIadvanced,
		playerTypeAIExpert,
		playerTypeAIEnd = playerTypeAIExpert,
        playerTypeRemote,
        /// <summary>
        /// meDifficulty1..10 take values 8..17; Start and End alias the ends, so range checks are
        /// inclusive.
        /// </summary>
        meDifficultyStart,
        meDifficulty1 = meDifficultyStart,
        meDifficulty2,
        meDifficulty3,
        meDifficulty4,
        meDifficulty5,
        meDifficulty6,
        meDifficulty7,
        meDifficulty8,
        meDifficulty9,
        meDifficulty10,
        meDifficultyEnd = meDifficulty10,
        /// <summary>
        /// Other names of the AI range 2..6, used as range bounds: AIEasy to AIHard and
        /// RemoteAIBest to RemoteAINovice.
        /// </summary>
        playerTypeAIEasy = playerTypeAIStart,
        playerTypeAIHard = playerTypeAIEnd,
        playerTypeRemoteAIBest = playerTypeAIStart,
        playerTypeRemoteAINovice = playerTypeAIEnd,
        /// <summary>
        /// Computer players of other kinds (18 and 19), outside every range above; AI turns are
        /// also given to these.
        /// </summary>
        playerTypeAIDaySim = meDifficultyEnd + 1,
        playerTypeAIWindow,
    };
    
    /// <summary>
    /// Type of move. 
    /// </summary>
    public enum MoveType
	{
        /// <summary>
        /// default(MoveType) is 0, which is pass, not invalidType, so an unset move reads as a
        /// pass.
        /// </summary>
        invalidType = -1,
        firstType = 0,

        pass = firstType,       // Pass turn.
        exchange,               // Exchange tiles (tiles put back in bag and then refilled from bag).
        play,                   // Play word + ack.
        playDuplicate,          // Play word in duplicate mode.
        challenge,              // Alleged word challenged.
        forfeit,                // game forfeited by a player
        nudge,                  // opponent or myself nudging remote player (followed by a pass)
        nudge_forfeit,          // opponent or myself nudging remote player (followed by a forfeit)
        /// <summary>
        /// count (8) is the number of real move types.
        /// </summary>
        count
    }
	
	/// <summary>
	/// Move validation error type.
	/// * This must be kept in sync with DZ version.
    /// </summary>
    public enum ValidationError
	{
        /// <summary>
        /// noError is 0, so a default ValidationError means no error; real errors run 1..10, ending
        /// at wordNotInDictionary.
        /// </summary>
        invalidError = -1,
        noError = 0,
        moveTypeInvalid,					// Mismatch between submitted MoveType and actual MoveType.
        playingTilesCountInvalid,			// playingTiles has size <= 0.
        playingTilesOverlapExistingTile,	// Trying to play a tile on a spot already taken.
        playingTilesOverlapEachOther,		// Trying to play 2 (or more) tiles at same position.
        playingTilesMustBeOnSameAxis,		// All playing tiles must be either on a horizontal or vertical axis.
        playingTilesMustFormAWord,			// All playing tiles must form a valid word.
        firstWordMustTouchCenter,			// First move must go through the center of the board.
        firstWordMustContainMoreThanOneLetter,	// First move must contain more than one tile...
        playingTilesMustTouchExistingTile,	// Pretty self explanatory.
        wordNotInDictionary,
    };
	
	#endregion
}
