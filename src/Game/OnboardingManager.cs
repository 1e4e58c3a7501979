using cyteria.bellevo.framework;
using Game.Extensions;
using Systems;
using Utils;

namespace Game
{
	/// <summary>
	/// Runs the first-launch tutorial: the player picks a game from the new-game page, the
	/// tutorial game is played with OnboardingGameFSM, and once it completes onboarding is done
	/// and the closing dialog (FinishTutorialDlgView) is shown.
	/// The state is kept in prefs under "Onboarding" as the JSON of its save group.
	/// </summary>
	public class OnboardingManager : Singleton<OnboardingManager>, ILoggable
	{
		private bool _isOnboardingDone;
		private bool _isOnboardingRestarted;
		private bool _pushNoteShown;
		private bool _isTutorialRunning;
		private bool _isOnlineTutorial;
		private bool _isTutorialGameCreated;
		private bool _onlineMatchCreatedAndShown;
		private OnboardingGameInfo _gameInfo = new OnboardingGameInfo();
		private OnboardingGameFSM _gameFSM;

		public OnboardingManager()
		{
			CanPressBack = true;
			AllowBoardZoom = true;
		}

		public bool IsOnboardingDone
		{
			get { return _isOnboardingDone; }
		}

		/// <summary>
		/// True once the tutorial was started again from the help page.
		/// </summary>
		public bool IsOnboardingRestarted
		{
			get { return _isOnboardingRestarted; }
		}

		/// <summary>
		/// True while the tutorial game is a game against the computer.
		/// </summary>
		public bool SinglePlayerTutorialState { get; private set; }

		/// <summary>
		/// Whether the tutorial lets the player leave the game window, and zoom the board.
		/// </summary>
		public bool CanPressBack { get; set; }

		public bool AllowBoardZoom { get; set; }

		public bool IsOnlineMatchCreatedAndShown()
		{
			return _onlineMatchCreatedAndShown;
		}

		public void Load()
		{
			SaveManager saveManager = SaveManager.Instance;
			if (saveManager == null)
			{
				return;
			}

			string json = saveManager.GetString(SaveItemName.ONBOARDING_GROUP_NAME, string.Empty);
			if (string.IsNullOrEmpty(json))
			{
				return;
			}

			SGEntry group = new SGEntry(SaveItemName.ONBOARDING_GROUP_NAME, SGType.sgGroup, null);
			SaveManager.ParseJsonSave(json, ref group);
			_isOnboardingDone = System.Convert.ToBoolean(group.GetValue(SaveItemName.ONBOARDING_DONE, false));
			_isOnboardingRestarted = System.Convert.ToBoolean(group.GetValue(SaveItemName.ONBOARDING_RESTARTED, false));
			_pushNoteShown = System.Convert.ToBoolean(group.GetValue(SaveItemName.ONBOARDING_PUSH_NOTE_SHOWN, false));
		}

		/// <summary>
		/// With save false the value is only staged; the caller commits prefs later.
		/// </summary>
		public void Save(bool save = true)
		{
			SaveManager saveManager = SaveManager.Instance;
			if (saveManager == null)
			{
				return;
			}

			SGEntry group = new SGEntry(SaveItemName.ONBOARDING_GROUP_NAME, SGType.sgGroup, null);
			group.AddItem(SaveItemName.ONBOARDING_DONE, SGType.sgBool, _isOnboardingDone);
			group.AddItem(SaveItemName.ONBOARDING_RESTARTED, SGType.sgBool, _isOnboardingRestarted);
			group.AddItem(SaveItemName.ONBOARDING_PUSH_NOTE_SHOWN, SGType.sgBool, _pushNoteShown);
			saveManager.SetString(SaveItemName.ONBOARDING_GROUP_NAME, group.ToJson(null), save);
		}

		/// <summary>
		/// Opens the new-game page, where the player chooses the tutorial game.
		/// </summary>
		public void StartTutorial()
		{
			_isTutorialRunning = true;
			_isOnlineTutorial = false;
			_isTutorialGameCreated = false;
			_onlineMatchCreatedAndShown = false;
			SinglePlayerTutorialState = false;
			CanPressBack = false;
			AllowBoardZoom = false;

			Singleton<UISignals>.Instance.GameSceneIsReady.RemoveListener(OnGameSceneIsReady);
			Singleton<UISignals>.Instance.GameSceneIsReady.AddListener(OnGameSceneIsReady);
			Singleton<UISignals>.Instance.TutorialIsActive.Post(true);
			Singleton<UISignals>.Instance.NewGameWindow.Post();
		}

		/// <summary>
		/// From the help page: onboarding counts as not done again and the tutorial starts over.
		/// </summary>
		public void RestartTutorial()
		{
			_isOnboardingDone = false;
			_isOnboardingRestarted = true;
			_gameInfo = new OnboardingGameInfo();
			Save(true);

			StartTutorial();
		}

		/// <summary>
		/// The tutorial game against the computer uses a fixed setup: one easy opponent with the
		/// teacher and best word on.
		/// </summary>
		public void UpdateSinglePlayerData(ref MatchSessionManager.SinglePlayerSetupData data)
		{
			data.SetupMode = MatchSetupMode.setupClassic;
			data.AiDifficulty = 0;
			data.AiPlayerCount = 1;
			data.IsTeacherEnabled = true;
			data.IsBestWordEnabled = true;
		}

		public void CreateSinglePlayerMatch(MatchSessionManager.SinglePlayerSetupData data)
		{
			UpdateSinglePlayerData(ref data);
			data.PlayerNames.Clear();
			data.PlayerNames.Add(UserExtensions.AvatarYouText());
			data.PlayerNames.Add(UserExtensions.AvatarAiUserText(null, 1));

			_isOnlineTutorial = false;
			_isTutorialGameCreated = true;
			SinglePlayerTutorialState = true;
			Singleton<MatchSessionManager>.Instance.CreateSinglePlayerMatch(data, false);
			Singleton<UISignals>.Instance.GameWindow.PostOnce();
		}

		/// <summary>
		/// The tutorial game against a random opponent needs the game server.
		/// </summary>
		public void OnRandomGamePressed()
		{
			if (!Network.NetworkState.IsConnectedToMayhem())
			{
				Singleton<NetworkErrorsSignals>.Instance.NoNetworkUI.Post();
				return;
			}

			_isOnlineTutorial = true;
			_isTutorialGameCreated = true;
			SinglePlayerTutorialState = false;
			LoadNextMatchSignals.Instance.PlayRandomOpponent.Post(Network.Speed.speedFast, false);
			GetReadyView.Create();
		}

		private void OnGameSceneIsReady()
		{
			// Only the game chosen through the tutorial is played with its hints.
			if (!_isTutorialRunning || !_isTutorialGameCreated || _gameFSM != null)
			{
				return;
			}

			if (_isOnlineTutorial)
			{
				_onlineMatchCreatedAndShown = true;
			}

			_gameFSM = new OnboardingGameFSM(OnTutorialGameCompleted, _gameInfo);
			_gameFSM.Init(_isOnlineTutorial);
			_gameFSM.Start();
		}

		private void OnTutorialGameCompleted()
		{
			_isTutorialRunning = false;
			_isTutorialGameCreated = false;
			_isOnboardingDone = true;
			SinglePlayerTutorialState = false;
			CanPressBack = true;
			AllowBoardZoom = true;
			Save(true);

			Singleton<UISignals>.Instance.GameSceneIsReady.RemoveListener(OnGameSceneIsReady);
			Singleton<UISignals>.Instance.TutorialIsActive.Post(false);

			// The machine is inside its last enter action here, so it is shut down a frame later.
			OnboardingGameFSM finishedFSM = _gameFSM;
			_gameFSM = null;
			CoroutineCreator.Instance.DelayActionOneFrame(() => {
				finishedFSM.Stop();
				finishedFSM.Shutdown();
			});

			// The closing dialog: play on, or open the help.
			FinishTutorialDlgView finishDialog = null;
			finishDialog = FinishTutorialDlgView.Create(() => finishDialog.Close());
		}

		public override void Shutdown()
		{
			Singleton<UISignals>.Instance.GameSceneIsReady.RemoveListener(OnGameSceneIsReady);
			if (_gameFSM != null)
			{
				_gameFSM.Stop();
				_gameFSM.Shutdown();
				_gameFSM = null;
			}

			base.Shutdown();
		}
	}
}
