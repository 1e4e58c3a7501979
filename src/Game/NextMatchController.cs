/*
 * Chooses which online match to open when the player swipes or asks for the next game. It cycles
 * through my-turn matches and, when none remain, through their-turn matches.
 * SetNextAndPreviousMatch caches the current match's neighbours in the active list, and a swipe
 * preloads the chosen neighbour. When that neighbour is the current match itself, a my-turn reload
 * is requested and the flow resumes in OnMyTurnMatchesUpdated. The waiting and cycling flags carry
 * state across that reload, and _firstTheirTurnMatch marks where their-turn cycling began so that
 * a full loop ends with a no-match signal.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Elements;
using Engine;
using Network;
using Systems;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using cyteria.bellevo;
using cyteria.bellevo.framework;

namespace Game
{
    public class NextMatchController
    {
		/// <summary>
		/// Set while a my-turn reload is outstanding; it blocks further swipes until the reload
		/// answers or preloading is cancelled.
		/// </summary>
		private bool _waitingOnMyTurnMatchUpdate = false;
		/// <summary>
		/// Holds the swipe direction across the reload; true means next.
		/// </summary>
		private bool _nextGameSwipeDirectionNext = false;
		/// <summary>
		/// Set once no usable my-turn match is left and navigation has switched to the their-turn
		/// list.
		/// </summary>
		private bool _isCyclingInTheirTurnGame = false;
		private ScrabbleMatch _nextScrabbleMatch = null;
		private ScrabbleMatch _previousScrabbleMatch = null;
		private ScrabbleMatch _currentScrabbleMatch = null;
		/// <summary>
		/// Reaching this match again during their-turn cycling means every their-turn match has
		/// been visited.
		/// </summary>
		private ScrabbleMatch _firstTheirTurnMatch = null;

		/// <summary>
		/// Cleared when the current match is offline, which makes swipes be ignored.
		/// </summary>
		private bool _isCurrentMatchOnline = true;

		public NextMatchController ()
		{
		
		}

		public void Init()
		{
			Singleton<LoadNextMatchSignals>.Instance.GotoNextMatch.AddListener(GotoNextMatch);
			Singleton<GameSignals>.Instance.AllOnlineMyTurnMatchesLoaded.AddListener(AllOnlineMyTurnMatchesLoaded);

			Singleton<GameSignals>.Instance.AllOnlineRecentMatchesLoaded.AddListener(AllOnlineRecentMatchesLoaded);
			Singleton<GameSignals>.Instance.OnlineRecentMatchesUpdated.AddListener(OnOnlineRecentMatchesUpdated);

			Singleton<GameSignals>.Instance.OnScrabbleMatchDeleted.AddListener (OnScrabbleMatchDeleted);
		}
		
		public void Shutdown()
		{
			Singleton<LoadNextMatchSignals>.Instance.GotoNextMatch.RemoveListener(GotoNextMatch);
			Singleton<GameSignals>.Instance.AllOnlineMyTurnMatchesLoaded.RemoveListener(AllOnlineMyTurnMatchesLoaded);

			Singleton<GameSignals>.Instance.AllOnlineRecentMatchesLoaded.RemoveListener(AllOnlineRecentMatchesLoaded);
			Singleton<GameSignals>.Instance.OnlineRecentMatchesUpdated.RemoveListener(OnOnlineRecentMatchesUpdated);

			Singleton<GameSignals>.Instance.OnScrabbleMatchDeleted.RemoveListener (OnScrabbleMatchDeleted);
		}

		public void PreloadMatch(ScrabbleMatch matchToPreload)
		{
			Singleton<MatchSessionManager>.Instance.SetLoadingOverlay(true, LoadingOverlayCaptionType.loadingCaptionType);
			
			Singleton<MatchSessionManager>.Instance.ResumeMatch(matchToPreload,
			                                                    MatchSessionManager.MatchResumingProps.matchResumingStayMainMenu);
		}

		/// <summary>
		/// Ignored while a session is pending, while a reload is outstanding, or when the current
		/// match is offline. When the cached neighbour equals the current match, the list offered
		/// nothing else, so a my-turn reload is requested instead.
		/// </summary>
		public void OnLoadNextOrPreviousGame(bool loadNext)
		{
			if (Singleton<MatchSessionManager>.Instance.IsPendingSession 
			    || _waitingOnMyTurnMatchUpdate 
				|| !_isCurrentMatchOnline)
			{
				return;
			}

			ScrabbleMatch nextMatch = loadNext ? _nextScrabbleMatch : _previousScrabbleMatch;

			if (nextMatch != _currentScrabbleMatch)
			{
				// If no loop marker is set yet, the first match reached in their-turn mode becomes
				// the marker.
				if (_isCyclingInTheirTurnGame && _firstTheirTurnMatch == null)
				{
					_firstTheirTurnMatch = nextMatch;
				}
				PreloadMatch(nextMatch);
			}
			else if (!_waitingOnMyTurnMatchUpdate)
			{
				Singleton<MatchSessionManager>.Instance.LoadMyTurnOnlineMatches();
				_waitingOnMyTurnMatchUpdate = true;
			}
		}

		/// <summary>
		/// Posts the preload error only when a reload was pending, then clears the wait so swipes
		/// work again.
		/// </summary>
		public void OnCancelPreloading()
		{
			if (_waitingOnMyTurnMatchUpdate)
			{
				Singleton<LoadNextMatchSignals>.Instance.ErrorOnMatchPreload.Post();
			}
			_waitingOnMyTurnMatchUpdate = false;
		}

		public void OnError()
		{
			OnCancelPreloading();
		}

		public void SetNextAndPreviousMatch(ScrabbleMatch currentMatch)
		{
			SetNextAndPreviousMatch(currentMatch, _isCyclingInTheirTurnGame ? TheirTurnMatchList : MyTurnMatchList);
		}

		/// <summary>
		/// The current match is looked up by reference. If it is not in the list, both neighbours
		/// become the first entry. Otherwise neighbours wrap: with 3 matches and the current one at
		/// index 2, next is index 0 and previous is index 1. With one match, or an empty list, both
		/// neighbours are the current match, which leads to a reload request.
		/// </summary>
		public void SetNextAndPreviousMatch(ScrabbleMatch currentMatch, List<OnlineMatch> matchList)
		{
			_currentScrabbleMatch = currentMatch;
			_isCurrentMatchOnline = _currentScrabbleMatch != null ? _currentScrabbleMatch.SessionType.IsOnlineMatchMode() : false;
			if (!matchList.Empty())
			{
				int currentMatchIndex = matchList.IndexOf(_currentScrabbleMatch as OnlineMatch);
				if (currentMatchIndex < 0)
				{
					_nextScrabbleMatch = matchList.First();
					_previousScrabbleMatch = matchList.First();
				}
				else
				{
					_nextScrabbleMatch = currentMatchIndex < matchList.Count - 1 ? matchList[currentMatchIndex + 1] : matchList.First();
					_previousScrabbleMatch = currentMatchIndex > 0 ? matchList[currentMatchIndex - 1] : matchList.Last();
				}
			}
			else
			{
				_nextScrabbleMatch = _currentScrabbleMatch;
				_previousScrabbleMatch = _currentScrabbleMatch;
			}
		}

		private List<OnlineMatch> MyTurnMatchList
		{
			get
			{
				return Singleton<MatchSessionManager>.Instance.MyTurnOnlineMatches;
			}
		}

		private List<OnlineMatch> TheirTurnMatchList
		{
			get
			{
				return Singleton<MatchSessionManager>.Instance.TheirTurnOnlineMatches;
			}
		}

		/// <summary>
		/// Handles the answer to a my-turn reload and does nothing unless this controller requested
		/// one.
		/// </summary>
		private void OnMyTurnMatchesUpdated()
		{
			if (_waitingOnMyTurnMatchUpdate)
			{
				_waitingOnMyTurnMatchUpdate = false;
				int theirTurnMatchCount = TheirTurnMatchList.Count;
				int myTurnMatchCount = MyTurnMatchList.Count;
				// With exactly one my-turn match, it counts only if it is not the match already
				// open. A null current match also makes the count not enough.
				bool enough = myTurnMatchCount > 0;
				if (myTurnMatchCount == 1)
				{
					ScrabbleMatch currentMatch = Singleton<MatchSessionManager>.Instance.CurrentMatch;
					bool notInMyTurnGame = currentMatch != null && (MyTurnMatchList.Last() != currentMatch);
					enough = enough && notInMyTurnGame;
				}
				
				if (enough)
				{
					_isCyclingInTheirTurnGame = false;
					_firstTheirTurnMatch = null;
					SetNextAndPreviousMatch(_currentScrabbleMatch);
					OnLoadNextOrPreviousGame(_nextGameSwipeDirectionNext);
				}
				else if (_isCyclingInTheirTurnGame)
				{
					// Their-turn cycling stops when there is no other their-turn match to move to.
					if ((theirTurnMatchCount == 0) 
					    || ((theirTurnMatchCount == 1) && (_currentScrabbleMatch == TheirTurnMatchList.Last())))
					{
						_isCyclingInTheirTurnGame = false;
						_firstTheirTurnMatch = null;
						Singleton<LoadNextMatchSignals>.Instance.NoMatchToPreload.Post();
					}
					else
					{
						SetNextAndPreviousMatch(_currentScrabbleMatch);
						ScrabbleMatch nextMatch = _nextGameSwipeDirectionNext ? _nextScrabbleMatch : _previousScrabbleMatch;
						// Returning to the starting match means the loop is complete.
						if (nextMatch == _firstTheirTurnMatch)
						{
							_firstTheirTurnMatch = null;
							Singleton<LoadNextMatchSignals>.Instance.NoMatchToPreload.Post();
						}
						else
						{
							OnLoadNextOrPreviousGame(_nextGameSwipeDirectionNext);
						}
					}
				}
				else
				{
					// With no my-turn matches but another their-turn match available, cycling
					// switches to the their-turn list and starts from the current match. The
					// no-match signal is posted either way, so the switch takes effect on the next
					// swipe.
					if ((theirTurnMatchCount > 0) && (myTurnMatchCount == 0))
					{
						if (!((theirTurnMatchCount == 1) && (_currentScrabbleMatch == TheirTurnMatchList.Last())))
						{
							_isCyclingInTheirTurnGame = true;
							_firstTheirTurnMatch = _currentScrabbleMatch;
						}
					}
					Singleton<LoadNextMatchSignals>.Instance.NoMatchToPreload.Post();
				}
			}
		}

		/// <summary>
		/// In their-turn mode every swipe first reloads my-turn matches, so a new my-turn match
		/// takes priority over continuing the loop.
		/// </summary>
		private void GameSceneSwipeOrGotoNextMatch(bool nextGameSwipeDirectionNext)
		{
			_nextGameSwipeDirectionNext = nextGameSwipeDirectionNext;

			if (_isCyclingInTheirTurnGame)
			{
				Singleton<MatchSessionManager>.Instance.LoadMyTurnOnlineMatches();
				_waitingOnMyTurnMatchUpdate = true;
			}
			else
			{
				OnLoadNextOrPreviousGame(_nextGameSwipeDirectionNext);
			}
	    }

		private void GotoNextMatch()
		{
			GameSceneSwipeOrGotoNextMatch(true);
		}

		/// <summary>
		/// Returns false without acting when the my-turn list is empty, so their-turn cycling is
		/// never started from this entry point.
		/// </summary>
		public bool SwitchToNextOnlineMyTurnMatch(bool nextGameSwipeDirectionNext = true)
		{
			if (!MyTurnMatchList.Empty())
			{
				GameSceneSwipeOrGotoNextMatch(nextGameSwipeDirectionNext);
				return true;
			}
			return false;
		}

		private void AllOnlineMyTurnMatchesLoaded(bool hasChanges)
		{
			OnMyTurnMatchesUpdated();
		}

		/// <summary>
		/// A refreshed list that has my-turn matches ends their-turn cycling. The neighbours are
		/// then recomputed from the list for the current mode.
		/// </summary>
		private void AllOnlineRecentMatchesLoaded(bool hasChanges = true)
		{
			if (_isCyclingInTheirTurnGame && !MyTurnMatchList.Empty())
			{
				_isCyclingInTheirTurnGame = false;
				_firstTheirTurnMatch = null;
			}
			SetNextAndPreviousMatch(_currentScrabbleMatch);
		}

		private void OnOnlineRecentMatchesUpdated()
		{
			AllOnlineRecentMatchesLoaded(true);
		}

		/// <summary>
		/// When the deleted match is the current match or a cached neighbour, all three are cleared
		/// and the online flag is reset. With all three null, the next swipe finds the neighbour
		/// equal to the current match and requests a my-turn reload.
		/// </summary>
		private void OnScrabbleMatchDeleted(ScrabbleMatch deletedMatch)
		{
			if (_currentScrabbleMatch == deletedMatch
			    || _previousScrabbleMatch == deletedMatch
			    || _nextScrabbleMatch == deletedMatch)
			{
				_isCurrentMatchOnline = true;
				_currentScrabbleMatch = null;
				_previousScrabbleMatch = null;
				_nextScrabbleMatch = null;
			}
		}
    }
}
