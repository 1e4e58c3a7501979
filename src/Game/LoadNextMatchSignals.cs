/*
 * Holds the signals about moving on to another match as one shared singleton. Each signal is
 * created once per instance and exposed read-only, so senders and listeners reach the same
 * objects. PlayRandomOpponent carries a Speed and a flag. PlayWithFriends carries a user list, a
 * Speed and a flag.
 */
using System.Collections.Generic;
using cyteria.bellevo.framework;
using strange.extensions.signal.impl;
using Network;

namespace Game
{

	public class LoadNextMatchSignals : Singleton<LoadNextMatchSignals>
	{
		private Signal _gotoNextMatch = new Signal();
		private Signal<Speed, bool> _playRandomOpponent = new Signal<Speed, bool>();
		private Signal<List<User>, Speed, bool> _playWithFriends = new Signal<List<User>, Speed, bool>();
		private Signal _exitingGameSceneManually = new Signal();
		private Signal _noMatchToPreload = new Signal();
		private Signal _errorOnMatchPreload = new Signal();

		public LoadNextMatchSignals()
		{
		}

		public Signal GotoNextMatch
		{
			get
			{
				return _gotoNextMatch;
			}
		}

		public Signal<Speed, bool> PlayRandomOpponent
		{
			get
			{
				return _playRandomOpponent;
			}
		}

		public Signal<List<User>, Speed, bool> PlayWithFriends
		{
			get
			{
				return _playWithFriends;
			}
		}

		public Signal ExitingGameSceneManually
		{
			get
			{
				return _exitingGameSceneManually;
			}
		}

		public Signal NoMatchToPreload
		{
			get
			{
				return _noMatchToPreload;
			}
		}

		public Signal ErrorOnMatchPreload
		{
			get
			{
				return _errorOnMatchPreload;
			}
		}
	}
}
