/*
 * Callbacks for online match loading: filtered match lists, the selected match, newly created
 * matches and load failures.
 */
using Utils;
using Network;

namespace Game
{
	/// <summary>
	/// Listener to be notified when online matches are available.
	/// </summary>
	public interface IOnlineMatchCreatorListener
	{
		void OnMatchesLoaded(MatchFilter matchFilter, bool empty, MatchUpdaterFSM.GetMatchHandler matchHandler, long requiredUpdateTime, PlayAnyoneFSM.LoadNewMatchHandler loadMatchHandler, string matchID);
		
		void OnSelectedMatchLoaded(ScrabbleMatch loadedMatch);
		
		void OnSelectedMatchLoadingError(ScrabbleMatch match, NetworkError networkError);
		
		void OnNewMatchCreated(ScrabbleMatch newMatch);

		/// <summary>
		/// Receives the same filter, handlers and match id as OnMatchesLoaded, so the listener has
		/// the same context on failure as on success.
		/// </summary>
		void ErrorOnMatchesLoad(MatchFilter matchFilter, MatchUpdaterFSM.GetMatchHandler matchHandler, PlayAnyoneFSM.LoadNewMatchHandler loadMatchHandler, string matchID);
	}

}
