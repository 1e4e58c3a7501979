using System.Collections.Generic;
using Network;
using Utils;

namespace Game
{
	/// <summary>
	/// Listener to be notified of successful or failed matches or requests operations.
	/// </summary>
	public interface IMatchSessionListener
	{
		void OnRecentMatchesLoaded(List<ScrabbleMatch> loadedMatches);
		void OnMyTurnMatchesLoaded(List<ScrabbleMatch> loadedMatches);
		void OnCompletedMatchesLoaded(List<ScrabbleMatch> loadedMatches);
		void OnMatchResumed(ScrabbleMatch loadedMatch);
		void OnNewMatchCreated(ScrabbleMatch newMatch);
		
		void ErrorOnMatchesLoad();
		void ErrorOnMatchCreate();
		/// <summary>
		/// Only this error callback carries the match and a NetworkError; the load and create
		/// errors carry no details.
		/// </summary>
		void ErrorOnMatchResumed(ScrabbleMatch match, NetworkError networkError);
		void OnMatchCreatorCancel();
	}
}
