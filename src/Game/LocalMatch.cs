/*
 * A match played on the device, either an offline game or pass-and-play. The given ID serves as
 * both the internal and the external match ID. It reports itself as always valid and deletable,
 * with no nudges and no friends play. Statistics change only for offline games. When the game
 * ends, the session's current match is deleted, the game saved, and the match moved to completed.
 * Outside masters edition, SaveMatch saves the match and then reloads it from the serialized data.
 */
namespace Game
{
    public class LocalMatch : ScrabbleMatch
    {
        public LocalMatch(Engine.MatchProperties props, string matchId, Utils.MatchMode sessionType)
            : base(props, sessionType)
        {
            _matchId = matchId;
        }

        public override string MatchID { get { return _matchId; } }

        public override string MatchID_Ext { get { return _matchId; } }

        public override bool IsValid { get { return true; } }

        public override bool IsNudgeAvailable { get { return false; } }

        public override bool IsNudgeForceForfeitAvailable { get { return false; } }

        public override bool IsDeleteMatchAvailable { get { return true; } }

        public override bool IsFriendsGame { get { return false; } }

        /// <summary>
        /// Always notEnded, whatever the board state. End-of-game handling goes through
        /// UpdateGameStats instead.
        /// </summary>
        public override Engine.EndGameCondition EndGameCondition
        {
            get
            {
                return Engine.EndGameCondition.notEnded;
            }
        }

        /// <summary>
        /// Only offline games record per-move statistics and save them right away. Pass-and-play
        /// moves leave the statistics untouched.
        /// </summary>
        protected override void UpdateMoveStats()
        {
            if (_sessionType == Utils.MatchMode.gameModeOfflineStart)
            {
                cyteria.bellevo.framework.Singleton<StatisticsManager>.Instance.UpdateMoveStats();
                cyteria.bellevo.framework.Singleton<StatisticsManager>.Instance.Save(true);
            }
        }

        protected override void UpdateGameStats()
        {
            switch (_sessionType)
            {
                case Utils.MatchMode.gameModeOfflineStart:
                    {
                        cyteria.bellevo.framework.Singleton<StatisticsManager>.Instance.OnGameEnded();
                        cyteria.bellevo.framework.Singleton<MatchSessionManager>.Instance.CurrentMatchSession.DeleteCurrentMatch();
                        Systems.SaveManager.Instance.SaveGame();
                        break;
                    }
                case Utils.MatchMode.gameModePassAndPlay:
                    {
						cyteria.bellevo.framework.Singleton<MatchSessionManager>.Instance.CurrentMatchSession.DeleteCurrentMatch();
						Systems.SaveManager.Instance.SaveGame();
						break;
                    }
                default:
                    // Any other mode is only logged. It still reaches MoveCurrentMatchToComplete
                    // below, without deleting or saving first.
                    if (this.IsLogEnabled()) this.LogError("Not implemented match mode: " + _sessionType.ToString());
                    break;
            }
			cyteria.bellevo.framework.Singleton<MatchSessionManager>.Instance.CurrentMatchSession.MoveCurrentMatchToComplete();
        }

        public override void SaveMatch()
        {
            // In masters edition, nothing is saved.
            if (!CurrentDefines.IsInMastersEdition)
            {
                cyteria.bellevo.framework.Singleton<MatchSessionManager>.Instance.CurrentMatchSession.SaveCurrentMatch();
                Systems.SaveManager.Instance.SaveGame();
                // After saving, a valid serialized match has its moves and racks cleared and
                // refilled from the serialized data, so memory holds the same state as the saved
                // copy.
                if (Serializer.IsValidMatch(this))
                {
                    ClearMoves();
                    ClearRacks();
                    ScrabbleMatch m = this;
                    Serializer.DeserializeAllMatchData(ref m);
                }
            }
        }

        // --------------------------------------------------------
        string _matchId;
    }
}
