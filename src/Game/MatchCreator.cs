/*
 * Base for match creators. A session registers itself as listener and calls Create, and the
 * subclass builds the match in CreateImpl, possibly later from a callback, then calls
 * OnMatchCreated to hand the match over. _match holds a match only between construction and
 * handover, so Cancel shuts down whatever is still pending before the subclass runs its own
 * cleanup. Loading and resuming are left to subclasses.
 */
using UnityEngine;
using Utils;

namespace Game
{
    public abstract class MatchCreator
    {
        protected IMatchSessionListener _listener;
        /// <summary>
        /// Match under construction; it is null once handed to the listener or cancelled.
        /// </summary>
        protected ScrabbleMatch _match;
        protected MatchMode _sessionType;

        public MatchCreator(MatchMode sessionType)
        {
            _listener = null;
            _match = null;

            _sessionType = sessionType;
        }

        public void RegisterListener(IMatchSessionListener listener)
        {
            _listener = listener;
        }

        public void UnregisterListener()
        {
            _listener = null;
        }

        public virtual void Shutdown()
        {
        }

        /// <summary>
        /// Method is called by MatchSession when new game needs to be initiated.
        /// </summary>
        public void Create(Engine.MatchProperties props)
        {
            CreateImpl(props);
        }

        public ScrabbleMatch CurrentMatch
        {
            get { return _match; }
        }

        /// <summary>
        /// Shuts down a match that was built but not yet handed over, then runs the subclass's own
        /// cancel steps.
        /// </summary>
        public void Cancel()
        {
            if (_match != null)
            {
                _match.Shutdown();
                _match = null;
            }

            CancelImpl();
        }

        public abstract int LoadMatches(Utils.MatchFilter matchFilter, bool forceCompleteReload = false);
        public abstract bool LoadMatch(Utils.MatchFilter matchFilter, MatchUpdaterFSM.GetMatchHandler getMatchHandler, long lastUpdateTime);
        public abstract bool LoadMatch(Utils.MatchFilter matchFilter, PlayAnyoneFSM.LoadNewMatchHandler loadMatchHandler, string matchID);
        public abstract void AddPlayers(ScrabbleMatch match);
        public abstract void ResumeMatch(ScrabbleMatch match);
        public abstract void LoadCachedMatches(out int nOnline, out int nRecent);

        public virtual bool IsLoadingMatches
        {
            get { return false; }
        }

        public virtual bool IsLoading(Utils.MatchFilter matchFilter)
        {
            return false;
        }

        /// <summary>
        /// Ownership passes to the listener. With no listener the match is shut down instead.
        /// Either way _match ends up null, so a later Cancel cannot shut down a match the session
        /// now holds.
        /// </summary>
        protected void OnMatchCreated()
        {
            if (_listener != null)
            {
                ScrabbleMatch newMatch = _match;
                _match = null;
                _listener.OnNewMatchCreated(newMatch);
            }
            else
            {
                _match.Shutdown();
            }

            _match = null;
        }

        protected abstract void CancelImpl();
        protected abstract void CreateImpl(Engine.MatchProperties props);
    }
}
