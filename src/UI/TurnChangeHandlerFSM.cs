/*
 * Drives the steps that follow a turn change in the game window as a signal-driven state machine:
 * an optional offline teacher animation, a refresh of rack, bag and players, an optional
 * pass-and-play popup, an optional tiles-left popup, an ad opportunity, and a final game window
 * update before the machine stops. Each check state picks its branch by posting _showPopup or
 * _next from its enter method. Because those two signals are registered on several states, the
 * transition they cause depends on the current state. Popup and ad states instead wait for signals
 * from the game, engine or ad systems.
 */
using cyteria.bellevo.framework;
using strange.extensions.signal.impl;

namespace UI
{
	public class TurnChangeHandlerFSM : StateMachine
	{
		private GameWindowView _parent;

		/// <summary>
		/// The same two signal instances are reused by every state, so a post means branch to a
		/// popup or continue only relative to the state that is current.
		/// </summary>
		private Signal _showPopup = new Signal();
		private Signal _next = new Signal();

		/// <summary>
		/// Set in Init so the first pass through ShowAdsEnter after Init never shows an ad.
		/// </summary>
		private bool _fsmFirstRun;

		/// <summary>
		/// Suppresses the pass-to-player popup for one check only; CheckForPassToPlayer resets it
		/// to false after each use.
		/// </summary>
		public bool NewPassAndPlay { get; set; }

		public TurnChangeHandlerFSM(GameWindowView parent)
		{
			_parent = parent;
		}
		
		public override void Init()
		{
			_fsmFirstRun = true;

			var engineSignals = Singleton<Engine.EngineSignals>.Instance;
			var gameSignals = Singleton<Game.GameSignals>.Instance;

			State offlineTeacher = new State(OfflineTeacherEnter, null);
			State updateTiles = new State(UpdateTilesEnter, null);
			State checkForPassToPlayer = new State(CheckForPassToPlayer, null);
			State passToPlayerPopup = new State(PassToPlayerPopupEnter, PassToPlayerPopupExit);
			State checkForTilesLeft = new State(CheckForTilesLeft, null);
			State tilesLeftPopup = new State(TilesLeftPopupEnter, null);
			State showAds = new State(ShowAdsEnter, null);
			State finish = new State(FinishEnter, null);

			// The teacher state is left either by the engine finishing the animation or by _next
			// when no teacher is needed.
			AddTransition(offlineTeacher, updateTiles, engineSignals.TeacherOfflineAnimCompleted);
			AddTransition(offlineTeacher, updateTiles, _next);
			AddTransition(updateTiles, checkForPassToPlayer, _next);
			AddTransition(checkForPassToPlayer, passToPlayerPopup, _showPopup);
			AddTransition(checkForPassToPlayer, checkForTilesLeft, _next);
			AddTransition(passToPlayerPopup, checkForTilesLeft, gameSignals.PassToPlayerPopupClosed);
			AddTransition(checkForTilesLeft, tilesLeftPopup, _showPopup);
			AddTransition(checkForTilesLeft, showAds, _next);
			AddTransition(tilesLeftPopup, showAds, gameSignals.TilesLeftPopupClosed);
			AddTransition(showAds, finish, gameSignals.AdsShown);

			InitilalState = offlineTeacher;
		}

		
		private enum PopupType
		{
			PassToPlayer,
			TilesLeft
		}
		private bool NeedToShowPopup(PopupType popupType)
		{
			// No popup of either kind is shown while the portrait main menu is active.
			if (Singleton<Game.NavigationManager>.Instance.IsInPortraitMainMenu)
			{
				return false;
			}

			var engine = Singleton<Engine.EngineAPI>.Instance;
			switch (popupType)
			{
				case PopupType.PassToPlayer:
				{
					return _parent.Match.MatchMode == Utils.MatchMode.gameModePassAndPlay && !NewPassAndPlay;
				}
				case PopupType.TilesLeft:
				{
					if (_parent.Match == null)
					{
						return false;
					}

					if (_parent.Match.Moves == null)
					{
						return false;
					}

					// A tiles-left popup needs more than one move, a current player, and an
					// unfinished game whose bag is empty with a local player to move, outside the
					// masters edition.
					if (_parent.Match.Moves.Count <= 1)
					{
						return false;
					}

					if (engine.CurrentPlayer == null)
					{
						return false;
					}

					if (!engine.HasGameEnded && engine.TilesLeft == 0
					    && engine.CurrentPlayer.PlayerType == Engine.PlayerType.playerTypeLocal
					    && !Game.CurrentDefines.IsInMastersEdition)
					{
						return true;
					}
					return false;
				}
			}

			return false;
		}
	
		private void OfflineTeacherEnter()
		{
			if (_parent.Match.MatchFSM.NeedToShowTeacher)
			{
				Singleton<Engine.EngineSignals>.Instance.WaitingForOfflineTeacherAnim.Post();
			}
			else
			{
				_next.Post();
			}
		}

		private void UpdateTilesEnter()
		{
			// The rack and bag count are refreshed except in online modes before any move exists;
			// players are refreshed in every case.
			if (!Utils.ScrabbleUtils.IsOnlineMatchMode(Singleton<Engine.EngineAPI>.Instance.MatchMode) || Game.ScrabblePlayerHelper.GetLastMove() != null)
			{
				_parent.Handler.Rack.UpdateTiles();
				_parent.UpdateBagCount(0);
			}
			_parent.UpdatePlayers();
			_next.Post();
		}

		private void CheckForPassToPlayer()
		{
			if (NeedToShowPopup(PopupType.PassToPlayer))
			{
				_showPopup.Post();
			}
			else
			{
				_next.Post();
			}
			NewPassAndPlay = false;
		}

		private void PassToPlayerPopupEnter()
		{
			var m_strMan = StringManager.Instance;
			_parent.ShowRackContent = false;
			string ttl = m_strMan.Localize("GSCNPP_TXT_PSSNPLY_TTL_STRID");
			string msg = m_strMan.Localize("GSCNPP_TXT_PASNPLY_MSG_STRID");
			int playerId;
			// TryParse leaves playerId at 0 on failure, which picks the first name; an id outside
			// PlayerNames uses the fallback text instead.
			int.TryParse(_parent.Match.MatchData.CurrentPlayer.PlayerId, out playerId);
			string playerName = "next player";
			if (playerId >= 0 && playerId < _parent.PlayerNames.Count)
			{
				playerName = _parent.PlayerNames[playerId];
			}
			msg = msg.Replace("[PLAYER_NAME]", playerName);

			string btnTitle = m_strMan.Localize("GSCNPP_BTN_PSSNPLY_CLS_STRID");

			var popupWindow = PopupDlgView.Create(ttl, msg, btnTitle, false);
			Singleton<Game.GameSignals>.Instance.PassToPlayerPopupOpened.Post();
			// Closing, the back key and a misclick all post the same signal, which moves the
			// machine on to the tiles-left check.
			popupWindow.OnClose = () => {Singleton<Game.GameSignals>.Instance.PassToPlayerPopupClosed.Post();};
			popupWindow.OnBackKeyPressed = () => {Singleton<Game.GameSignals>.Instance.PassToPlayerPopupClosed.Post();};
			popupWindow.OnMisclick = () => {Singleton<Game.GameSignals>.Instance.PassToPlayerPopupClosed.Post();};
		}
			
		private void PassToPlayerPopupExit()
		{
			// Restores the rack contents hidden while the popup was open.
			_parent.ShowRackContent = true;
		}

		private void CheckForTilesLeft()
		{
			if (NeedToShowPopup(PopupType.TilesLeft))
			{
				_showPopup.Post();
			}
			else
			{
				// Players are refreshed here only when no popup is shown.
				_parent.UpdatePlayers();
				_next.Post();
			}
		}

		private void TilesLeftPopupEnter()
		{
			// The machine stays in this state until TilesLeftPopupClosed is posted.
			var opponents = Game.ScrabblePlayerHelper.GetOpponents();
			TilesLeftPopupView.Create(opponents);
		}

		private bool AreAdsAfterEventPopupDisabled()
		{
			var fallEvent = Singleton<Game.Events_Manager>.Instance.FallEvent;
			return fallEvent != null && Singleton<Game.Events_Manager>.Instance.FallEvent.AreAdsAfterPopupDisabled;
		}

		private void EnableAdsAfterEventPopup()
		{
			var fallEvent = Singleton<Game.Events_Manager>.Instance.FallEvent;
			if (fallEvent != null)
			{
				fallEvent.AreAdsAfterPopupDisabled = false;
			}
		}

		private void ShowAdsEnter()
		{
			// The first run after Init never shows an ad, but still clears the event flag so it
			// cannot suppress a later one.
			if (_fsmFirstRun)
			{
				_fsmFirstRun = false;
				
				if (AreAdsAfterEventPopupDisabled())
				{
					EnableAdsAfterEventPopup();
				}

				SkipAds();
				return;
			}

			// On later runs the event flag suppresses exactly one ad opportunity and is cleared at
			// the same time.
			if (AreAdsAfterEventPopupDisabled())
			{
				EnableAdsAfterEventPopup();
				SkipAds();
				return;
			}

			var lastMove = Game.ScrabblePlayerHelper.GetLastMove();
			if (lastMove != null)
			{
				// Moves by a non-local player and nudges never lead to an ad; a null last move
				// falls through to the rate-app step.
				if (!Singleton<Engine.EngineAPI>.Instance.GetPlayer(lastMove.PlayerId).IsLocal || lastMove.Type == Engine.MoveType.nudge)
				{
					SkipAds();
					return;
				}
			}
			
			Singleton<Systems.RateAppManager>.Instance.StartRateAppProcess(
				Systems.RateAppManager.ImpressionType.EndOfTurn,
				() =>
				{
					// An ad is awaited only in free builds with ads remotely enabled and one
					// loaded; TurnEndUnconditional is posted in both branches.
					if (Game.DefineConstants.IsFree &&
					    Singleton<RemoteConstants.RemoteConstantsManager>.Instance.AdsEnabled &&
					    Singleton<Ads.AdManager>.Instance != null && Singleton<Ads.AdManager>.Instance.IsLoaded)
					{
						Singleton<Game.GameSignals>.Instance.TurnEnd.Post();
						Singleton<Ads.AdSignals>.Instance.FullScreenAdComplete.AddListener(OnAdsShownOrSkipped);
					}
					else
					{
						SkipAds();
					}
					Singleton<Game.GameSignals>.Instance.TurnEndUnconditional.Post();
				});
		}

		private void SkipAds()
		{
			Singleton<Game.GameSignals>.Instance.AdsShown.Post();
		}
		
		private void OnAdsShownOrSkipped()
		{
			// The listener removes itself first, so a later FullScreenAdComplete does not advance
			// this machine again.
			Singleton<Ads.AdSignals>.Instance.FullScreenAdComplete.RemoveListener(OnAdsShownOrSkipped);
			Singleton<Game.GameSignals>.Instance.AdsShown.Post();
		}

		private void FinishEnter()
		{
			// Final step; the machine stops itself after updating the game window.
			_parent.UpdateGameWindowState(true);
			Stop();
		}

	}
}	
