/*
 * Sets up the shared filtered match loader for the recent-matches filter with the general
 * match-list refresh interval. Between Init and Shutdown, its update handler listens to the
 * session's recent loaded signal.
 */
using cyteria.bellevo.framework;
using Game;
using Utils;

namespace Game.Internal
{
    internal class RecentMatchesLoader : FilteredMatchesLoader
    {
        public RecentMatchesLoader() : base(MatchFilter.matchFilterRecent)
        {
            UpdateIntervalMs = DefineConstants.REFRESH_MATCH_LIST_TIME_MS;
        }

        public override void Init()
        {
            base.Init();
            Singleton<GameSignals>.Instance.SessionRecentMatchesLoaded.AddListener(OnLoadedAndNeedUpdate);
        }

        public override void Shutdown()
        {
            base.Shutdown();
            Singleton<GameSignals>.Instance.SessionRecentMatchesLoaded.RemoveListener(OnLoadedAndNeedUpdate);
        }
    }
}
