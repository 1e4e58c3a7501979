namespace Game
{
	using System.Collections.Generic;
	using Network;
	using cyteria.bellevo.framework;
	using strange.extensions.signal.impl;
	using Utils;

	/// <summary>
	/// Loads one filtered match list from the server: a full reload when the client's current
	/// matches are given, otherwise only the changes since the latest known update. The reply goes
	/// into the client's match lists and the creator is told with OnMatchesLoaded or
	/// ErrorOnMatchesLoad, which also answer a pending get-match or new-match handler.
	/// </summary>
	public class LoadOnlineMatchesFSM : StateMachine, IGameDataListener, ILoggable
	{
		private MayhemSocialClient _client;
		private OnlineMatchCreator _creator;
		private MatchFilter _matchFilter;
		private long _latestMatchTime;
		private List<MayhemMatch> _currentMatches;
		private MatchUpdaterFSM.GetMatchHandler _getMatchHandler;
		private long _requiredUpdateTime;
		private PlayAnyoneFSM.LoadNewMatchHandler _loadNewMatchHandler;
		private string _matchID;

		private Signal _loadedSignal = new Signal();
		private Signal _failedSignal = new Signal();

		public LoadOnlineMatchesFSM(MayhemSocialClient client, OnlineMatchCreator creator, MatchFilter matchFilter, long latestMatchTime, List<MayhemMatch> currentMatches, MatchUpdaterFSM.GetMatchHandler getMatchHandler, long requiredUpdateTime)
		{
			_client = client;
			_creator = creator;
			_matchFilter = matchFilter;
			_latestMatchTime = latestMatchTime;
			_currentMatches = currentMatches;
			_getMatchHandler = getMatchHandler;
			_requiredUpdateTime = requiredUpdateTime;
		}

		public LoadOnlineMatchesFSM(MayhemSocialClient client, OnlineMatchCreator creator, MatchFilter matchFilter, long latestMatchTime, PlayAnyoneFSM.LoadNewMatchHandler loadNewMatchHandler, string matchID)
		{
			_client = client;
			_creator = creator;
			_matchFilter = matchFilter;
			_latestMatchTime = latestMatchTime;
			_loadNewMatchHandler = loadNewMatchHandler;
			_matchID = matchID;
		}

		public override void Init()
		{
			SetName("LoadOnlineMatchesFSM");

			State loadState = AddState(LoadEnter, LoadExit);
			State loadedState = AddState(LoadedEnter, null);
			State failedState = AddState(FailedEnter, null);

			AddTransition(loadState, loadedState, _loadedSignal);
			AddTransition(loadState, failedState, _failedSignal);

			InitilalState = loadState;
		}

		private void LoadEnter()
		{
			if (this.IsLogEnabled())
			{
				this.Log("NET_PLAY. LoadOnlineMatchesFSM. filter=" + _matchFilter + ". latestMatchTime=" + _latestMatchTime + ". full=" + (_currentMatches != null), LoggingCategory.NetworkPlay);
			}
			_client.GetPostScrabbleMatches_v3(this, _matchFilter, _latestMatchTime, _currentMatches);
		}

		private void LoadExit()
		{
			_client.CancelRequests(this);
		}

		/// <summary>
		/// The creator shuts this machine down from here, so it is told only after the request
		/// callbacks have returned.
		/// </summary>
		private void LoadedEnter()
		{
			bool empty = _client.GetMayhemMatchesByFilter(_matchFilter).Count == 0;
			_creator.OnMatchesLoaded(_matchFilter, empty, _getMatchHandler, _requiredUpdateTime, _loadNewMatchHandler, _matchID);
		}

		private void FailedEnter()
		{
			_creator.ErrorOnMatchesLoad(_matchFilter, _getMatchHandler, _loadNewMatchHandler, _matchID);
		}

		#region IGameDataListener implementation
		public void OnRequestSucceed(RequestType requestType, HTTPGameData gameData)
		{
			NetworkError error = NetworkUtils.GetError(gameData);
			HTTPMayhemScrabbleMatchesData matchesData = gameData as HTTPMayhemScrabbleMatchesData;
			if (error == NetworkError.errorNone && matchesData != null)
			{
				// A full reload replaces the list; an update only adds and refreshes matches.
				_client.OnMatchListReceived(matchesData, _matchFilter, _currentMatches != null);
				_loadedSignal.Post();
			}
			else
			{
				if (this.IsLogEnabled())
				{
					this.LogError("LoadOnlineMatchesFSM: filter " + _matchFilter + ", error " + error);
				}
				_failedSignal.Post();
			}
		}

		public void OnRequestFailed(RequestType requestType, TransmissionErrorCode code)
		{
			if (this.IsLogEnabled())
			{
				this.Log("LoadOnlineMatchesFSM: filter " + _matchFilter + ", request failed " + code, LoggingCategory.NetworkPlay);
			}
			_failedSignal.Post();
		}

		/// <summary>
		/// A request cancelled from outside (e.g. at logout) ends the load as failed, so the filter
		/// can be loaded again.
		/// </summary>
		public void OnRequestCancelled(RequestType requestType)
		{
			_failedSignal.Post();
		}
		#endregion
	}
}
