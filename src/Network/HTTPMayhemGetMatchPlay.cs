/*
 * Describes one play in a match: who made it, its type string, score, payload, next turn and the
 * words formed. GetPlayType turns the type string into an enum, and two HTTPGameData wrappers
 * carry either one play or a list of plays with an update time and a finished flag.
 */
using System.Collections.Generic;

namespace Network
{
    public class MatchPlayData
    {
        public enum PlayType
        {
            unknown,
            playWord,
            skipTurn,
            swapTiles,
            resign,
            challengePlay,
            cancel,
            nudge,
		    nudgeForfeited
        }

        public int TilesExchangeCount;
        public int Score;
        public string UserID = string.Empty;
        public string Type = string.Empty;
        public string Data = string.Empty;
        public string NextPlayerTurn = string.Empty;
        public List< string > AllWords { get; private set; }

        public MatchPlayData()
        {
            AllWords = new List<string>();
        }

        /// <summary>
        /// string.Copy throws on null; the three strings start empty, so this fails only if one was
        /// set to null. AllWords gets a new list holding the same strings.
        /// </summary>
        public MatchPlayData( MatchPlayData copy )
        {
            UserID  = string.Copy(copy.UserID);
            Type    = string.Copy(copy.Type);
            Data    = string.Copy(copy.Data);
            NextPlayerTurn = copy.NextPlayerTurn;
            Score = copy.Score;

            AllWords = new List<string>();
            AllWords.AddRange( copy.AllWords );
            TilesExchangeCount = copy.TilesExchangeCount;
        }

        /// <summary>
        /// Compares with exact, case-sensitive equality; any other value, including an empty Type
        /// or "play_word", gives unknown.
        /// </summary>
        public PlayType GetPlayType()
        {
            if (Type == "PLAY_WORD") return PlayType.playWord;
            if (Type == "SKIP_TURN") return PlayType.skipTurn;
            if (Type == "SWAP_TILES") return PlayType.swapTiles;
            if (Type == "RESIGN") return PlayType.resign;
            if (Type == "CHALLENGE_PLAY") return PlayType.challengePlay;
            if (Type == "CANCEL") return PlayType.cancel;
            if (Type == "NUDGE") return PlayType.nudge;
		    if (Type == "NUDGED_FORFEIT") return PlayType.nudgeForfeited;

            return PlayType.unknown;
        }

        public string GetPlayerId()
        {
            return UserID;
        }
    }

    public class HTTPMatchMatchPlayData : HTTPGameData
    {
        public MatchPlayData Play = new MatchPlayData();
    }

    public class HTTPMatchPlaysData : HTTPGameData
    {
        public long updateTime;
        public bool matchFinished;
        public List<MatchPlayData> Plays = new List<MatchPlayData>();
    }
}
