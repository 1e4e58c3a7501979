/*
 * Keeps the player's decisions on incoming timer-mode challenges as two match-ID lists. The lists
 * are saved through SaveManager as ';'-joined strings, loaded at Init, and cleared for a match
 * when its game ends. An incoming-challenge popup appears at most once per match, only while no
 * waiter view is showing and no decision is stored. For a declined challenge, the match is hidden
 * and a popup shown; closing it releases the match if it is current. As a network listener, the
 * class forfeits and hides the match named in a successful post-play response.
 */
using System.Collections.Generic;
using System;

namespace Game
{
	/// <summary>
	/// Supports the player to make decisions about incoming challenges.
	/// </summary>
	public class IncomingChallengesHandler : Network.IGameDataListener, ILoggable
	{
		/// <summary>
		/// Matches whose declined popup is open. An entry is added when the popup is created and
		/// removed when it is closed.
		/// </summary>
		private List<OnlineMatch> _declinedSpeedPlayMatches = new List<OnlineMatch>();
		private List<string> _acceptedMatchIds = new List<string>();
		private List<string> _declinedMatchIds = new List<string>();

		public IncomingChallengesHandler()
		{
		}

		/// <summary>
		/// Must run before the lists are queried, because loading replaces both lists with the
		/// saved values.
		/// </summary>
		public void Init()
		{
			LoadAcceptedList();
			LoadDeclinedList();

			cyteria.bellevo.framework.Singleton<Engine.EngineSignals>.Instance.GameEndDataCompleted.AddListener(GameEndDataCompleted);
		}

		public void Shutdown()
		{
			cyteria.bellevo.framework.Singleton<Engine.EngineSignals>.Instance.GameEndDataCompleted.RemoveListener(GameEndDataCompleted);
		}

		public void NotifyAboutIncomingTimerMatch(OnlineMatch match)
		{
			// Returns without setting the shown flag, so a later call can still show the popup
			// once the waiter views are gone.
			if (cyteria.bellevo.framework.WaiterView.AreThereAnyWaiterViews)
			{
				return;
			}

			if (match.IsCompleted || !match.ShouldShowATimerModeFriendChallengePopup || match.IsTimerChallengePopupShown)
			{
				return;
			}

			// Set before the decision check. A match already accepted or declined is marked as
			// shown too, so it never gets the popup.
			match.IsTimerChallengePopupShown = true;

			if (!IsAcceptedMatch(match) && !IsDeclinedMatch(match))
			{
				IncomingSpeedPlayDlgView.Create(match, this);
			}
		}

		public void NotifyAboutDeclinedTimerMatch(OnlineMatch match)
		{
			if (!match.ShouldShowDeclinedTimerModeChallengePopup)
			{
				return;
			}

			var declinedMatch = _declinedSpeedPlayMatches.Find((OnlineMatch a) =>
			{
				return a.MatchID == match.MatchID;
			});

			// A match already waiting on its declined popup is skipped, so repeated notifications
			// do not stack popups.
			if (declinedMatch == null)
			{
				OnlineUser opponent = match.FindUser((ScrabbleUser user) =>
				{
					return user.IsRemote;
				}) as OnlineUser;
				if (opponent == null)
				{
					if (this.IsLogEnabled())
						this.LogWarning("NotifyAboutDeclinedTimerMatch: match opponent is unexpectedly null!");
					return;
				}

				// This callback runs when the popup is closed. It looks the match up again by ID
				// and removes it. A refund dialog is shown only if that match had ads disabled.
				DeclinedSpeedPlayPopupView.Create(opponent, delegate()
				{
					//record popup has been displayed
					declinedMatch = _declinedSpeedPlayMatches.Find((OnlineMatch a) =>
					{
						return a.MatchID == match.MatchID;
					});

					if (declinedMatch != null)
					{
						_declinedSpeedPlayMatches.Remove(declinedMatch);

						if (declinedMatch.AreAdsDisabled)
						{
							declinedMatch.ShowMatchRefundDialog(false);
						}
					}

					// If the declined match is the one on screen, it is released and the game
					// scene cleared, so nothing is left showing it.
					if (cyteria.bellevo.framework.Singleton<MatchSessionManager>.Instance.CurrentMatch != null &&
					    cyteria.bellevo.framework.Singleton<MatchSessionManager>.Instance.CurrentMatch.MatchID == match.MatchID)
					{
						cyteria.bellevo.framework.Singleton<MatchSessionManager>.Instance.ReleaseCurrentMatch();
						cyteria.bellevo.framework.Singleton<GameSignals>.Instance.ClearGameScene.Send();
						cyteria.bellevo.framework.Singleton<GameSignals>.Instance.UpdateSelectionInList.Post();
					}
				});

				// Recorded after the popup is created and hidden from the match lists until the
				// popup is dismissed.
				_declinedSpeedPlayMatches.Add(match);
				cyteria.bellevo.framework.Singleton<MatchSessionManager>.Instance.HideMatch(match);
			}
		}

		public void OnRequestSucceed(Network.RequestType requestType, Network.HTTPGameData gameData)
		{
			// Any other request type, or a response that carries a Mayhem error, goes to
			// OnRequestFailed, which only logs.
			if (requestType == Network.RequestType.MAYHEM_POST_PLAY &&
			    Network.NetworkUtils.GetMayhemError(gameData) == null)
			{
				Network.HTTPMayhemPostPlayData playData = gameData as Network.HTTPMayhemPostPlayData;

				if (playData != null)
				{
					string matchId = playData.matchId;

					if (!string.IsNullOrEmpty(matchId))
					{
						MatchSessionManager matchSessionManager = cyteria.bellevo.framework.Singleton<MatchSessionManager>.Instance;
						// Searches the my-turn matches first and the their-turn matches only if
						// nothing was found there. An ID found in neither list is ignored.
						OnlineMatch match = matchSessionManager.MyTurnOnlineMatches.Find((OnlineMatch m) =>
						{
							return m.MatchID == matchId;
						});

						if (match == null)
						{
							match = matchSessionManager.TheirTurnOnlineMatches.Find((OnlineMatch m) =>
							{
								return m.MatchID == matchId;
							});
						}

						if (match != null)
						{
							matchSessionManager.OnMatchForfeited(match);
							cyteria.bellevo.framework.Singleton<MatchSessionManager>.Instance.HideMatch(match);
						}
					}
				}
			}
			else
			{
				OnRequestFailed(requestType, Network.TransmissionErrorCode.CODE_ERROR_GENERIC);
			}
		}

		public void OnRequestFailed(Network.RequestType requestType, Network.TransmissionErrorCode code)
		{
			if (this.IsLogEnabled()) this.LogError("IncomingChallengesManager: resign failed.");
		}

		public void OnRequestCancelled(Network.RequestType requestType)
		{
			OnRequestFailed(requestType, Network.TransmissionErrorCode.CODE_ERROR_GENERIC);
		}

		/// <summary>
		/// Duplicates are ignored, and the list is saved only when an ID is actually added.
		/// </summary>
		public void AcceptMatch(OnlineMatch match)
		{
			if (!_acceptedMatchIds.Contains(match.MatchID))
			{
				_acceptedMatchIds.Add(match.MatchID);
				SaveAcceptedList();
			}
		}

		public void DeclineMatch(OnlineMatch match)
		{
			if (!_declinedMatchIds.Contains(match.MatchID))
			{
				_declinedMatchIds.Add(match.MatchID);
				SaveDeclinedList();
			}
		}

		/// <summary>
		/// Removes every copy of the ID and saves even when nothing was removed.
		/// </summary>
		public void RemoveAcceptedMatch(OnlineMatch match)
		{
			_acceptedMatchIds.RemoveAll((string id) =>
			{
				return id.Equals(match.MatchID);
			});

			SaveAcceptedList();
		}

		public void RemoveDeclinedMatch(OnlineMatch match)
		{
			_declinedMatchIds.RemoveAll((string id) =>
			{
				return id.Equals(match.MatchID);
			});

			SaveDeclinedList();
		}

		public bool IsAcceptedMatch(OnlineMatch match)
		{
			return _acceptedMatchIds.Contains(match.MatchID);
		}

		public bool IsDeclinedMatch(OnlineMatch match)
		{
			return _declinedMatchIds.Contains(match.MatchID);
		}

		private void SaveAcceptedList()
		{
			Systems.SaveManager.Instance.SetString("AcceptedMatchIds", _acceptedMatchIds.ToDelimitedString(';'), true);
		}

		private void SaveDeclinedList()
		{
			Systems.SaveManager.Instance.SetString("DeclinedMatchIds", _declinedMatchIds.ToDelimitedString(';'), true);
		}

		private void LoadAcceptedList()
		{
			// A missing key yields an empty string, which ToList turns into an empty list.
			_acceptedMatchIds = Systems.SaveManager.Instance.GetString("AcceptedMatchIds", string.Empty).ToList(';');
		}

		private void LoadDeclinedList()
		{
			_declinedMatchIds = Systems.SaveManager.Instance.GetString("DeclinedMatchIds", string.Empty).ToList(';');
		}

		/// <summary>
		/// When the current online match ends, its ID is dropped from both lists, so the saved
		/// strings do not keep finished matches.
		/// </summary>
		private void GameEndDataCompleted(Engine.EndGameCondition condition)
		{
			OnlineMatch om = cyteria.bellevo.framework.Singleton<MatchSessionManager>.Instance.CurrentMatch as OnlineMatch;
			if (om != null)
			{
				RemoveAcceptedMatch(om);
				RemoveDeclinedMatch(om);
			}
		}
	}
}
