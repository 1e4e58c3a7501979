/*
 * Maintains the completed-matches list. It is a filtered loader fixed to the completed filter,
 * refreshing every REFRESH_MATCH_LIST_TIME_MS. It also hears the session-level
 * completed-matches-loaded signal, which can end a pending load and update the session manager.
 */
using Utils;
using cyteria.bellevo.framework;

namespace Game.Internal
{
    internal class CompletedMatchesLoader : FilteredMatchesLoader
    {
        public CompletedMatchesLoader()
            : base(MatchFilter.matchFilterCompleted)
        {
            UpdateIntervalMs = DefineConstants.REFRESH_MATCH_LIST_TIME_MS;
        }

        public override void Init()
        {
            base.Init();
            Singleton<GameSignals>.Instance.SessionCompletedMatchesLoaded.AddListener(OnLoadedAndNeedUpdate);
        }

        public override void Shutdown()
        {
            base.Shutdown();
            Singleton<GameSignals>.Instance.SessionCompletedMatchesLoaded.RemoveListener(OnLoadedAndNeedUpdate);
        }
    }
}
