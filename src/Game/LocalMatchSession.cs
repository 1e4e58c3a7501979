/*
 * Runs sessions on this device: matches are saved, deleted and reloaded through the serializer,
 * and LocalMatchCreator builds them. For solo-versus-HAL and pass-and-play sessions it listens for
 * finished turn changes, and it asks for the local match list to refresh when a running match now
 * waits on a local user. When the base class releases the current match, this class saves it
 * first, but only while the manager's current session has the same type as the match.
 */
using Engine;
using cyteria.bellevo.framework;

namespace Game
{
    public class LocalMatchSession : MatchSession
    {
        public LocalMatchSession(Utils.MatchMode sessionType) : base(sessionType) { }
        public override void Init()
        {
            base.Init();

            // Init and Shutdown test the same session type, which is fixed at construction, so the
            // listener added here is the one removed there.
            if (SessionType == Utils.MatchMode.gameModeSoloVsHAL
                || SessionType == Utils.MatchMode.gameModePassAndPlay)
            {
                Singleton<EngineSignals>.Instance.ChangeTurnDataCompleted.AddListener(OnChangeTurnDataCompleted);
            }
        }

        public override void Shutdown()
        {
            if (SessionType == Utils.MatchMode.gameModeSoloVsHAL
                || SessionType == Utils.MatchMode.gameModePassAndPlay)
            {
                // The listener is removed before base.Shutdown releases the matches.
                Singleton<EngineSignals>.Instance.ChangeTurnDataCompleted.RemoveListener(OnChangeTurnDataCompleted);
            }

            base.Shutdown();
        }
        public override void SaveCurrentMatch()
        {
            Serializer.SerializeMatch(_currentMatch);
        }
        public override void DeleteCurrentMatch()
        {
            Serializer.DeleteMatchData(_currentMatch);
        }
        public void DeleteMatch(ScrabbleMatch match)
        {
            Serializer.DeleteMatchData(match);
        }
        /// <summary>
        /// Unlike ReleaseCurrentMatch, this skips OnMatchReleased, so the match is unloaded without
        /// being saved.
        /// </summary>
        public void ReleaseCurrentLocalMatch()
        {
            if (_currentMatch != null)
            {
                _currentMatch.MatchAIController.Shutdown();
                _currentMatch.Unload();
                _currentMatch = null;
            }
        }

        public uint GetOngoingMatchesCount()
        {
            uint count = 0;
            // Only the recent list is counted; matches held in the cache or the completed list are
            // not.
            foreach (ScrabbleMatch match in _recentMatchContainer)
            {
                if (!match.IsCompleted)
                {
                    ++count;
                }
            }
            return count;
        }

        protected override void LogoutImpl() { }
        protected override void CancelImpl() { }
        protected override void OnMatchReleased()
        {
            MatchSessionManager matchSessionManager = Singleton<MatchSessionManager>.Instance;

            if (matchSessionManager != null)
            {
                var currentMatchSession = matchSessionManager.CurrentMatchSession;
                var currentMatch = _currentMatch;

                // The match is saved only when the manager's active session has the same type as
                // the match; a missing manager, session or match skips the save.
                if (currentMatch != null 
                    && currentMatchSession != null 
                    && currentMatchSession.SessionType == currentMatch.SessionType)
                {
                    currentMatch.SaveMatch();
                }
            }
        }

        protected override MatchCreator CreateMatchCreator()
        {
            return new LocalMatchCreator(SessionType);
        }

        protected override IMoveValidator CreateMoveValidator()
        {
            return new LocalMoveValidator();
        }
        protected override IRackFiller CreateRackFiller()
        {
            return new CustomRackFiller();
        }
        /// <summary>
        /// No final score calculator is used; InitCurrentMatch checks the calculator for null
        /// before computing final scores.
        /// </summary>
        protected override IFinalScoreCalculator CreateFinalScoreCalculator()
        {
            return null;
        }

        private void OnChangeTurnDataCompleted()
        {
            if (_currentMatch == null)
            {
                return;
            }
            // The list is refreshed only while the match is still running and the turn now belongs
            // to a user on this device.
            if (!_currentMatch.IsCompleted && _currentMatch.IsCurrentUserLocal)
            {
                Singleton<GameSignals>.Instance.UpdateLocalMatchesList.Post();
            }
        }

    }
}
