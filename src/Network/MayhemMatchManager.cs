/*
 * Keeps the client's recent and completed match lists in step with server responses and the local
 * cache, and schedules writing them to local storage. Server data arrives through
 * OnMatchesReceived or AddMatch, and cached data through OnCachedMatchesDesearialized. Each entry
 * is either merged into an existing match with the same URI or built by CreateMatch. Changes only
 * set flags, through SaveMatchesToLocalPrefs and the two signal handlers. OnUpdate, which has to
 * be called regularly, writes the lists once more than a second has passed without a new request.
 */
using System;
using System.Collections.Generic;
using Game;
using Utils;
using cyteria.bellevo.framework;
using Network;

namespace Network {
	public class MayhemMatchManager : ILoggable {
		private MayhemSocialClient _client;
		private List<MayhemMatch> _recentMatches = new List<MayhemMatch>();
		private List<MayhemMatch> _completedMatches = new List<MayhemMatch> ();
		/// <summary>
		/// Time of the latest save request. OnUpdate waits until more than a second has passed
		/// since it, and DateTime(0) makes the next OnUpdate write at once.
		/// </summary>
		private DateTime _timeOfLastSerializeRequst;
		private bool _needSerializeMatches;
		private bool _needSerializeCompletedMatches;
		private bool _needSerializeAsFullUpdate;

		public MayhemMatchManager(MayhemSocialClient client) {
			_client = client;

			Singleton<GameSignals>.Instance.SaveRecentMatches.AddListener(OnSaveRecentMatches);
			Singleton<GameSignals>.Instance.MatchIsUpdated.AddListener(OnOnlineMatchUpdated);
		}
		
		private Predicate<MayhemMatch> IDSearcher(string searchID) {
			// Compares each match's ID with the given string; the lookups in this class pass a
			// MatchURI here.
			return delegate(MayhemMatch x) { return x.ID == searchID; };
		}
		
		public void Shutdown(){
			Singleton<GameSignals>.Instance.MatchIsUpdated.RemoveListener(OnOnlineMatchUpdated);
			Singleton<GameSignals>.Instance.SaveRecentMatches.RemoveListener(OnSaveRecentMatches);
		}
		
		public void AddMatch(MayhemScrabbleMatchData matchData, MatchFilter matchFilter) {
			List<MayhemMatch> matches = matchFilter == MatchFilter.matchFilterCompleted ? _completedMatches : _recentMatches;
			AddMatchInCollection(matchData, matches);
			SaveMatchesToLocalPrefs(false);
		}

		public void OnMatchesReceived(HTTPMayhemScrabbleMatchesData data, MatchFilter matchFilter, bool fullUpdate) {
			// An empty partial update changes nothing, while an empty full update still goes on
			// and clears the list.
			if(data.Matches.List.Count == 0 && !fullUpdate)
				return;

			if (matchFilter == MatchFilter.matchFilterCompleted)
				UpdateCompletedMatches (data, fullUpdate);
			else
				UpdateRecentMatches (data, fullUpdate);
		}

		public void OnCachedMatchesDesearialized(MayhemScrabbleMatchesData matches, MatchFilter matchFilter) {
			List<MayhemMatch> recentMatchesToUpdate = matchFilter == MatchFilter.matchFilterCompleted ? _completedMatches : _recentMatches;
			foreach (MayhemScrabbleMatchData match in matches.List) {
				// Cached matches that are still awaiting users are not restored. No save is
				// requested, because this data came from the cache.
				if (match.Properties.State == "AWAITING_USERS")
					continue;
				AddMatchInCollection (match, recentMatchesToUpdate);
			}
		}

		private void ClearNonExistingMatches(ref List<MayhemMatch> matches, HashSet<string> existingMatches) {
			List<MayhemMatch> toCache = new List<MayhemMatch>();
			foreach(var mayhemMatch in matches) {
				if(existingMatches.Contains(mayhemMatch.MatchID)) {
					toCache.Add(mayhemMatch);
				}
			}

			// The old list object is emptied and the field is pointed at a new list. A list
			// obtained earlier from RecentMatches or CompletedMatches therefore ends up empty and
			// detached.
			matches.Clear();
			matches = toCache;
		}

		private void UpdateRecentMatches(HTTPMayhemScrabbleMatchesData data, bool fullUpdate) {
			// A full update that carries existingMatches keeps only the listed matches, by
			// MatchID. Without it, the list is cleared and rebuilt from the response.
			if (fullUpdate && data.existingMatches != null) {
				ClearNonExistingMatches(ref _recentMatches, data.existingMatches); 
			} else if (fullUpdate) {
				_recentMatches.Clear ();
			}

			List<MayhemScrabbleMatchData> matchesData = data.Matches.List;

			foreach (MayhemScrabbleMatchData matchData in matchesData)
			{
				AddMatchInCollection (matchData, _recentMatches);
			}
			
			SaveMatchesToLocalPrefs(fullUpdate);
		}

		private void UpdateCompletedMatches(HTTPMayhemScrabbleMatchesData data, bool fullUpdate) {
			if (fullUpdate && data.existingMatches != null) {
				ClearNonExistingMatches(ref _completedMatches, data.existingMatches); 
			} else if (fullUpdate) {
				_completedMatches.Clear ();
			}
			
			List<MayhemScrabbleMatchData> matchesData = data.Matches.List;
			foreach (MayhemScrabbleMatchData matchData in matchesData)
			{
				var recentMatch = GetRecentMatchByURI(matchData.Properties.MatchURI);
				// A recent match reported as completed is moved to the front of the completed list
				// and updated in place rather than created again. Its save is left to the call at
				// the end.
				if (recentMatch != null) {
					MoveMatchToCompleted(recentMatch, false);
					recentMatch.UpdateMatchData(matchData);
				} else {
					AddMatchInCollection (matchData, _completedMatches);
				}
			}
			
			SaveMatchesToLocalPrefs(fullUpdate);
		}

		public void OnUpdate() {
			if(_needSerializeMatches)
				if((DateTime.Now - _timeOfLastSerializeRequst).TotalSeconds > 1.0) {
					Serializer.SerializeMayhemMatches(_client.GetMatchModeFromAuthenticator(), _recentMatches, _needSerializeCompletedMatches ? _completedMatches : null, _needSerializeAsFullUpdate);
					_needSerializeCompletedMatches = false;
					_needSerializeAsFullUpdate = false;
					_needSerializeMatches = false;
				}
		}

		private void OnOnlineMatchUpdated(OnlineMatch onlineMatch) {
			if(onlineMatch == null)
				return;
			// Only updates to matches under this client's authenticator trigger a save.
			if(onlineMatch.MayhemMatch.Client.Authenticator == _client.Authenticator)
			{
				_needSerializeMatches = true;
				_timeOfLastSerializeRequst = DateTime.Now;
			}
			
		}

		private void OnSaveRecentMatches(Authenticator auth, bool justNow) {
			if(auth == _client.Authenticator)
			{
				_needSerializeMatches = true;
				// justNow backdates the request so the next OnUpdate writes without waiting.
				_timeOfLastSerializeRequst = justNow ? new DateTime(0) : DateTime.Now;
			}
		}

		public void RemoveMatch(MayhemMatch mayhemMatch) {
			// The recent list is tried first, and the completed list only if the match was not
			// found there.
			if (!_recentMatches.Remove (mayhemMatch)) {
				_completedMatches.Remove (mayhemMatch);
			}

			SaveMatchesToLocalPrefs(true);
			_timeOfLastSerializeRequst = new DateTime(0);
		}

		public void MoveMatchToCompleted(MayhemMatch mayhemMatch, bool updateLocalPrefs) {
			if (mayhemMatch != null)
				if (_recentMatches.Remove (mayhemMatch)) {
					// Only matches found in the recent list are moved. They go to index 0 and are
					// never added twice.
					if (!_completedMatches.Contains (mayhemMatch)) {
						_completedMatches.Insert (0, mayhemMatch);
					}
					if (updateLocalPrefs)
						SaveMatchesToLocalPrefs (true);
				}
		}
		
		public void ClearAllMatches() {
			_recentMatches.Clear();
			_completedMatches.Clear();
		}
		
		public MayhemMatch GetRecentMatchByURI(string matchURI) {
			return _recentMatches.Find(IDSearcher(matchURI));
		}

		public MayhemMatch GetCompletedMatchByURI(string matchURI) {
			return _completedMatches.Find(IDSearcher(matchURI));
		}

		public bool IsUserInMatch(MayhemScrabbleMatchData match, string mayhemUserId) {
			foreach(MayhemMatchUserData user in match.Users) {
				if(user.UserId == mayhemUserId)
					return true;
			}
			
			return false;
		}

		public List<MayhemMatch> RecentMatches
		{
			get { return _recentMatches; }
		}

		public List<MayhemMatch> CompletedMatches
		{
			get { return _completedMatches; }
		}
		
		private MayhemMatch CreateMatch(MayhemScrabbleMatchData match)
		{
			// A URI already in the recent list blocks creation, even when the target is the
			// completed list.
			if(GetRecentMatchByURI(match.Properties.MatchURI) != null)
				return null;

			string excludedUserId = "10000000000000000000000000000000000001";
			// Any match that includes this user ID is skipped.
			if(IsUserInMatch(match, excludedUserId))
				return null;

			// Private matches are skipped until all starting users have joined.
			if(match.Properties.Access == "PRIVATE" && match.Users.Count < match.Properties.StartUserCount)
				return null;

			MayhemMatch newMatch = new MayhemMatch(_client, match);

			foreach(MayhemMatchUserData user in match.Users )
			{
				newMatch.AddUser( _client.CreateUserFromMatch(user) );
			}
			
			// Empty seats are filled with WaitingUser: 2 users with StartingPlayerCount 4 add two
			// waiting users.
			for(int i = match.Users.Count; i < newMatch.StartingPlayerCount; ++i)
				newMatch.AddUser( _client.WaitingUser );
			
			return newMatch;
		}
		
		private void CreateMayhemMatchInCollection(MayhemScrabbleMatchData match, List<MayhemMatch> matchCollection)
		{
			MayhemMatch newMatch = CreateMatch(match);
			if(newMatch != null)
				matchCollection.Add(newMatch);
		}
		
		private void AddMatchInCollection(MayhemScrabbleMatchData matchData, List<MayhemMatch> matchCollection)
		{
			MayhemMatch existedMatch = matchCollection.Find(IDSearcher(matchData.Properties.MatchURI));
			
			if(existedMatch != null)
			{
				existedMatch.UpdateMatchData(matchData);
			}
			else
			{
				CreateMayhemMatchInCollection(matchData, matchCollection);
			}
		}
		
		public void Logout() {
			// Clearing the lists and then requesting a full save writes empty lists on the next
			// OnUpdate.
			ClearAllMatches ();
			SaveMatchesToLocalPrefs (true);
		}
		
		private void SaveMatchesToLocalPrefs(bool fullUpdate)
		{
			_needSerializeMatches = true;
			_timeOfLastSerializeRequst = DateTime.Now;
			_needSerializeCompletedMatches = true;
			// A pending full update stays until written, so a partial save requested after a full
			// one within the debounce window is still written as full.
			_needSerializeAsFullUpdate = _needSerializeAsFullUpdate || fullUpdate;
		}
	}
}
