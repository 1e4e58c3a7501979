/*
 * Sets up the shared filtered match loader for the my-turn filter with the my-turn refresh
 * interval. Between Init and Shutdown, its update handler listens to the session's my-turn loaded
 * signal.
 */
using cyteria.bellevo;
using cyteria.bellevo.framework;
using Game;
using Utils;

namespace Game.Internal
{
    internal class MyTurnMatchesLoader : FilteredMatchesLoader
    {
        public MyTurnMatchesLoader() : base(MatchFilter.matchFilterMyTurn)
        {
            UpdateIntervalMs = DefineConstants.REFRESH_MY_TURN_MATCH_LIST_TIME_MS;
        }

        public override void Init()
        {
            base.Init();
            // The listener is added after the base setup and removed after the base shutdown.
            Singleton<GameSignals>.Instance.SessionMyTurnMatchesLoaded.AddListener(OnLoadedAndNeedUpdate);
        }

        public override void Shutdown()
        {
            base.Shutdown();
            Singleton<GameSignals>.Instance.SessionMyTurnMatchesLoaded.RemoveListener(OnLoadedAndNeedUpdate);
        }
    }
}
