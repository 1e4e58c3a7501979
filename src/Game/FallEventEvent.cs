/*
 * Runs a four-tier seasonal challenge on top of EventBase. It builds a fixed array of progress
 * tasks, turns gameplay signals into task progress, and hands out tier prizes as each tier's three
 * tasks finish. AddTaskSignalListeners wires game and engine signals into the On… handlers, and
 * each handler counts only when the player has joined, the event is running and the current tier
 * matches. Completing a task posts one of Task1Completed to Task3Completed, which all lead into
 * CheckFullCompletition. ShowEventsPopup drives a chain of completion popups, and most state is
 * saved through SaveManager under keys prefixed with EventName.
 */
namespace Game
{
	using System;
	using cyteria.bellevo.framework;
	using Elements;
	using Engine;
	using Network;
	using strange.extensions.signal.impl;
    using Systems;
	using UnityEngine;
	using Widgets;

	public sealed class FallEventEvent : EventBase
	{
		#region Public Enums

		// These correspond to the indexes in _tasks array.
		public const int TASK_START_GAMES = 0;
		public const int TASK_WIN_GAMES = 1;
		public const int TASK_TOTAL_SCORE = 2;
		public const int TASK_TWO_LETTER_WORDS= 3;
		public const int TASK_THREE_LETTER_WORDS = 4;
		public const int TASK_FIVE_LETTER_WORDS = 5;
		public const int TASK_LETTERS_2X = 6;
		public const int TASK_DOUBLE_WORDS = 7;
		public const int TASK_TRIPLE_WORDS = 8;
		public const int TASK_WIN_HARD_AI = 9;
		public const int TASK_POINT_TURNS = 10;
		public const int TASK_PLAY_BINGO = 11;

		// Index 12 - 14 are for the special e-mail.
		private const int TASK_ONLINE_GAMES = 12; 
		private const int TASK_WORDS = 13;
		private const int TASK_POINTS = 14;

		// 15th and 16th tasks are for tracking.
		private const int TASK_OFFLINE_GAMES = 15;
		private const int TASK_DIFFERENT_ONLINE_GAMES = 16;

		/// <summary>
		/// Length of EventTasks: every index from 0 to 16 holds exactly one task, so adding a task
		/// means raising this count and adding its constant.
		/// </summary>
		private const int TASK_NUMBER_OF_TASKS = 17;

		#endregion

		#region Private Constants

		private const string DIFF_MATCHES_SAVE_NAME = "_Task";
		private const string CODE_TEMPLATE = "[#_REDEMPTION_CODE]";

		#endregion

		#region Private Variables
		/// <summary>
		/// The caller's callback from ShowEventsPopup, run once the popup chain finds nothing left
		/// to show.
		/// </summary>
		Action _onFinishPopupShowing;
		/// <summary>
		/// Captured by SetupAdditionalBoardParams from the last board that got an event style; it
		/// stays null until a board is set up, and ClearBoardThemeAndUnlockStoreBoards resets only
		/// that board.
		/// </summary>
		BoardPainter boardPainter;
		#endregion

		#region Public Signals
		/// <summary>
		/// Each tier reuses these three signals: slot one, two or three of the tier in play posts
		/// its signal, so a listener cannot tell tiers apart without reading TierLevel.
		/// </summary>
		public Signal<SpecialEvent_Task> Task1Completed = new Signal<SpecialEvent_Task>();
		public Signal<SpecialEvent_Task> Task2Completed = new Signal<SpecialEvent_Task>();
		public Signal<SpecialEvent_Task> Task3Completed = new Signal<SpecialEvent_Task>();
		#endregion
	
		#region Constructors
		/// <summary>
		/// Passes a fixed event name to the base together with the JSON name; the join link carries
		/// the same placeholder text as CODE_TEMPLATE.
		/// </summary>
		public FallEventEvent( string jsonName ) : base( "WE2016", jsonName )
		{
			_rulesLink = "https://challenge.example/en-us/Rules";
			_prizesLink = "https://challenge.example/en-us/Prizes";
			_joinLink = "http://www.redeem.example/[#_REDEMPTION_CODE]";
			_shareLink = "http://share.example/wordgame";
			
		}
		#endregion
		#region Properties
		public bool AllTiersFullyCompleted	{ 
			get	{
				// True only after tier 4, the last one, has all its tasks done; for an untiered
				// event it is always false.
				return IsTieredEvent && TierLevel == 4 && AllTasksCompleted;
			}
		}
		#endregion
		
		/// <summary>
		/// Used while building tasks so that only the current tier's three tasks start out visible.
		/// </summary>
		bool inTier(int possTier)
		{
			return possTier == TierLevel;
		}
		
		/// <summary>
		/// Called when the tier changes. It reloads the saved tier, then either builds the tasks
		/// from scratch or re-runs visibility on the existing ones so the new tier's tasks show and
		/// the others hide. It then re-applies the listener and queues a board redraw, so tier-3
		/// square highlights appear or disappear.
		/// </summary>
		public void ResetAllTasksForNewTier() {
			ReconcileSavedTierLevel();
			if (EventTasks == null) {
				CreateAndInitializeEvents();
			}else 
			{
				for (int i = 0; i < EventTasks.Length; i++) {
					EventTasks[i].SetVisibilityBasedOnTaskTier(TierLevel);
				}

				if (_specialEventListener != null) {
					SetSpecialEventListener(_specialEventListener);
				}

				Singleton<GameSignals>.Instance.RedrawCurrentBoardForEvent.PostOnce();
			}
		}
		
		/// <summary>
		/// Returns at once if EventTasks already exists. Tiered tasks take their targets from
		/// _tasksMaxValues by task index and are tagged with their tier for later visibility
		/// changes.
		/// </summary>
		public override void CreateAndInitializeEvents() {
			// Already created, no need to redo
			if(EventTasks != null){
				return;
			}

			EventTasks = new SpecialEvent_Task[TASK_NUMBER_OF_TASKS];
			// TIER 1 //			
			EventTasks[0] = new SpecialEvent_Task(EventName,TASK_START_GAMES,_tasksMaxValues[TASK_START_GAMES],Task1Completed,inTier(1),TIER_ONE);
			EventTasks[1] = new SpecialEvent_Task(EventName,TASK_WIN_GAMES,_tasksMaxValues[TASK_WIN_GAMES],Task2Completed,inTier(1),TIER_ONE);
			EventTasks[2] = new SpecialEvent_Task(EventName,TASK_TOTAL_SCORE,_tasksMaxValues[TASK_TOTAL_SCORE],Task3Completed,inTier(1),TIER_ONE);
			//TIER 2 
			EventTasks[3] = new SpecialEvent_Task(EventName,TASK_TWO_LETTER_WORDS,_tasksMaxValues[TASK_TWO_LETTER_WORDS],Task1Completed,inTier(2),TIER_TWO);
			EventTasks[4] = new SpecialEvent_Task(EventName,TASK_THREE_LETTER_WORDS,_tasksMaxValues[TASK_THREE_LETTER_WORDS],Task2Completed,inTier(2),TIER_TWO);
			EventTasks[5] = new SpecialEvent_Task(EventName,TASK_FIVE_LETTER_WORDS,_tasksMaxValues[TASK_FIVE_LETTER_WORDS],Task3Completed,inTier(2),TIER_TWO);
			// TIER 3 //
			EventTasks[6] = new SpecialEvent_Task(EventName,TASK_LETTERS_2X,_tasksMaxValues[TASK_LETTERS_2X],Task1Completed,inTier(3),TIER_THREE);
			EventTasks[7] = new SpecialEvent_Task(EventName,TASK_DOUBLE_WORDS,_tasksMaxValues[TASK_DOUBLE_WORDS],Task2Completed,inTier(3),TIER_THREE);
			EventTasks[8] = new SpecialEvent_Task(EventName,TASK_TRIPLE_WORDS,_tasksMaxValues[TASK_TRIPLE_WORDS],Task3Completed,inTier(3),TIER_THREE);
			// TIER 4 //
			EventTasks[9] = new SpecialEvent_Task(EventName,TASK_WIN_HARD_AI,_tasksMaxValues[TASK_WIN_HARD_AI],Task1Completed,inTier(4),TIER_FOUR);
			EventTasks[TASK_POINT_TURNS] = new SpecialEvent_Task(EventName,TASK_POINT_TURNS,_tasksMaxValues[TASK_POINT_TURNS],Task2Completed,inTier(4),TIER_FOUR);
			EventTasks[TASK_PLAY_BINGO] = new SpecialEvent_Task(EventName,TASK_PLAY_BINGO,_tasksMaxValues[TASK_PLAY_BINGO],Task3Completed,inTier(4),TIER_FOUR);
			// UNRELATED TO TIERS!
			EventTasks[TASK_ONLINE_GAMES] = new SpecialEvent_Task(EventName,TASK_ONLINE_GAMES,1000,null,false);
			EventTasks[TASK_WORDS] = new SpecialEvent_Task(EventName,TASK_WORDS,1000,null,false);
			EventTasks[TASK_POINTS] = new SpecialEvent_Task(EventName,TASK_POINTS,10000,null,false);
			EventTasks[TASK_OFFLINE_GAMES] = new SpecialEvent_Task(EventName,TASK_OFFLINE_GAMES,1000,null,false);
			EventTasks[TASK_DIFFERENT_ONLINE_GAMES] = new SpecialEvent_Task(EventName,TASK_DIFFERENT_ONLINE_GAMES,1000,null,false);

			// The listener is applied here only on first initialization; ResetAllTasksForNewTier
			// re-applies it for tasks that already exist.
			if( !_eventsInitialized  && _specialEventListener!=null )
				SetSpecialEventListener( _specialEventListener );

			
		}

		/// <summary>
		/// No bounds check: index must be 0–16 and EventTasks must already be built.
		/// </summary>
		public bool IsTaskComplete(int index){
			return EventTasks [index].Completed;
		}

		/// <summary>
		/// Decides which board squares glow. A bonus square glows until its tier-3 task is done;
		/// for example, double and triple letter squares stop once TASK_LETTERS_2X completes.
		/// Normal squares always glow while the event runs and is accepted, and any other type,
		/// such as the center, never glows.
		/// </summary>
		public bool ShouldAnimateSquareType( Elements.SquareType squareType ){
			bool shouldAnimate = false;

			// Only animate if our event is still on and in progress
			if (IsEventGoing && IsEventAccepted) {
				switch (squareType) {
				case SquareType.squareDoubleLetter:
				case SquareType.squareTripleLetter:
					shouldAnimate = !EventTasks [TASK_LETTERS_2X].Completed;
					break;
				case SquareType.squareDoubleWord:
					shouldAnimate = !EventTasks [TASK_DOUBLE_WORDS].Completed;
					break;
				case SquareType.squareTripleWord:
					shouldAnimate = !EventTasks [TASK_TRIPLE_WORDS].Completed;
					break;
				case SquareType.squareNormal:
					shouldAnimate = true;
					break;
				}
			}

			return shouldAnimate;
		}

		public void SetTutorialCompleted(){
			_tutorialCompleted = true;
			// The key is prefixed with EventName, so the tutorial flag is kept separately for each
			// event.
			SaveManager.Instance.SetBool(EventName + "_EventTutorialCompleted", _tutorialCompleted, true);
		}

		/// <summary>
		/// Opting out also drops the event board style; opting back in restores nothing here.
		/// </summary>
		public override void SetPlayerOptedOut( bool optedOut = true ){
			base.SetPlayerOptedOut( optedOut );
			if( optedOut ){
				ClearBoardThemeAndUnlockStoreBoards();
			}
		}

		public bool HasCompletedTutorial(){
			return _tutorialCompleted;
		}


		/// <summary>
		/// The body runs once per event. The _Completed flag is stored before tasks are counted, so
		/// later calls skip it, and players who never joined (_joinedTime of 0) are skipped as
		/// well.
		/// </summary>
		protected override void CheckAll_Results(){
			bool eventComplete = SaveManager.Instance.GetBool (EventName + "_Completed", false);

			if (_joinedTime > 0 && !eventComplete) {
				SaveManager.Instance.SetBool (EventName + "_Completed", true, true);

				int count = 0;
				// Count the amount of tasks the user completed, to count the amount of hits for our rewards out of total available
				for (int i = 0; i < EventTasks.Length; ++i) {
					if (EventTasks [i].VisibleTask && EventTasks[i].Completed) {
						count++;
					}
				}


			}
		}


		
		/// <summary>
		/// Shows the intro popup only while the event runs, the device is online and the player has
		/// not opted out, and only until the _Welcome flag is saved; this method never sets that
		/// flag.
		/// </summary>
		public void CheckNeedToShowWelcomePopup(){
			if (!IsEventGoing || !NetworkState.IsConnectedToNetwork() || _playerOptedOut ) {
				return;
			}

			if( !SaveManager.Instance.GetBool( EventName + "_Welcome", false ) ){
				FallEventIntroPopupView.Create(true);

			}
		}

		/// <summary>
		/// Records the minutes left at join time; DoesUserJoin treats any positive value as joined.
		/// </summary>
		public void UserPassedWelcomePopup( bool join ){
			if( join ){
				_joinedTime = MinutesTillEnd;
				SaveManager.Instance.SetInt(EventName+"_JoinedTime",MinutesTillEnd,true);
			}	

		}
		
		/// <summary>
		/// The join steps run only while no join time is saved, so repeated calls just post the
		/// tiered event button again.
		/// </summary>
		public void JoinEvent(bool replay = false){
			if (SaveManager.Instance.GetInt (EventName + "_JoinedTime", 0) < 1) {
				UserPassedWelcomePopup (true);

				if (Singleton<DisplayManager>.Instance.IsLandscape || Singleton<DisplayManager>.Instance.IsLansdcapeLike){
					Singleton<GameSignals>.Instance.RedrawCurrentBoardForEvent.PostOnce ();
				}

				if(replay){
					// Don't want to resume from where they left off.
					SaveManager.Instance.SetLong( EventName + "_RollingStart",0,false);
					EventStarted();
				}
				
				Singleton<GameSignals>.Instance.SetEventOptionsState.Post(1,true);
				// Arms the one-shot end display, which TryTriggerEventCompletionDisplay later
				// reads and clears.
				SaveManager.Instance.SetBool (EventName + "_DisplayCompletion", true, false);
			}

			Singleton<GameSignals>.Instance.DisplayTieredEventButton.Post(true);
		}


		public bool DoesUserJoin(){
			return _joinedTime > 0;
		}
		
		/// <summary>
		/// Only the upper bound is checked. A popup is due once for each visible, completed task,
		/// tracked by its saved PopupShown flag.
		/// </summary>
		private bool NeedToShowTaskCompletedPopup( int taskId ){
			if( EventTasks != null && taskId < EventTasks.Length ){
				return EventTasks[taskId].VisibleTask && EventTasks[taskId].Completed && !EventTasks[taskId].PopupShown;
			}
			return false;
		}
		
		/// <summary>
		/// The task is marked as shown before the popup is created, so when the popup calls back
		/// into ShowNextPopup the chain moves on to the next task instead of repeating this one.
		/// </summary>
		private void ShowTaskCompletedPopup( int taskId ){
			if( EventTasks != null && taskId < EventTasks.Length ){
				EventTasks[taskId].OnPopupShown();
				FallEventChallengeCompletePopupView.Create( taskId, EventTasks[taskId].MaxProgress , ShowNextPopup );
			}
		}
		
		/// <summary>
		/// In tiered mode the flag is looked up by TierLevel, so each tier's all-tasks popup shows
		/// once.
		/// </summary>
		private bool NeedToShowCongratulationsPopup(){
			if (AllTasksCompleted) {
				if( !IsTieredEvent ){
					return !_finalPopupShown;
				}else
				{
					return !_tierFinalPopupsShown[TierLevel];
				}

			}
			
			return false;
		}
		/// <summary>
		/// The flag is saved before the popup opens, for the same re-entry reason as task popups;
		/// the tiered key ends with the tier number, e.g. EventName + "_Final_2".
		/// </summary>
		private void ShowCongratulationsPopup(){
			if( !IsTieredEvent ){
				_finalPopupShown = true;
				SaveManager.Instance.SetBool( EventName + "_Final", _finalPopupShown, true );
				FallEventCongratsPopupView.Create( EventTasks, ShowNextPopup );
			}else
			{
				_tierFinalPopupsShown[TierLevel] = true;
				SaveManager.Instance.SetBool( EventName + "_Final_" + TierLevel.ToString(), true, true );
				FallEventCongratsPopupView.Create( EventTasks, ShowNextPopup );
			}
			
		}
		
		/// <summary>
		/// Entry point for the popup chain; finishAction replaces any earlier callback and runs
		/// once nothing remains to show.
		/// </summary>
		public void ShowEventsPopup( Action finishAction ){
			_onFinishPopupShowing = finishAction;
			ShowNextPopup();
		}

		/// <summary>
		/// Shows at most one popup per call: the first pending task popup by index, otherwise the
		/// congratulations popup. Each popup calls back here when it closes, so the chain ends on
		/// the first call that finds nothing and then runs the finish callback. Ads after popups
		/// are disabled whenever one is shown, and if EventTasks is null the callback runs at once.
		/// </summary>
		private void ShowNextPopup(){
			bool showingPopup = false;

			if( EventTasks != null ){
				for( int i = 0; i < EventTasks.Length; i++ ){
					if( NeedToShowTaskCompletedPopup( i ) ){
						ShowTaskCompletedPopup( i );
						AreAdsAfterPopupDisabled = true;
						showingPopup = true;
						break;
					}
				}
				if( !showingPopup && NeedToShowCongratulationsPopup() ){
					ShowCongratulationsPopup();
					AreAdsAfterPopupDisabled = true;
					showingPopup = true;
				}
			}


			if( !showingPopup ){
				if( _onFinishPopupShowing != null ){
					_onFinishPopupShowing();
				}
			}
		}
		
		public bool NeedToTriggerEventCompletionDisplay() {
			if (IsTieredEvent) {
				// The tiered check needs the last tier's congratulations flag and the armed
				// _DisplayCompletion key; untiered events use the single final flag instead.
				return AllTiersFullyCompleted && _tierFinalPopupsShown[TIER_FOUR] && SaveManager.Instance.GetBool (EventName + "_DisplayCompletion", false);
			}

			return AllTasksCompleted && _finalPopupShown && SaveManager.Instance.GetBool(EventName + "_DisplayCompletion", false);
		}
		
		/// <summary>
		/// Clears the one-shot flag, so the end view appears at most once per arming, and always
		/// hides the tiered event button.
		/// </summary>
		public void TryTriggerEventCompletionDisplay() {
			if( SaveManager.Instance.GetBool( EventName + "_DisplayCompletion", false ) ){
				SaveManager.Instance.SetBool( EventName + "_DisplayCompletion", false, false );
				EventDurationEndedView.Create();
			}

			Singleton<GameSignals>.Instance.DisplayTieredEventButton.Post(false);
		}
		
		#region Task Completed Handler
		
		/// <summary>
		/// All three handlers run the same check; whichever slot finishes last triggers the prize
		/// logic.
		/// </summary>
		private void OnTask1Completed( SpecialEvent_Task task ){
			CheckFullCompletition();
		}
		
		private void OnTask2Completed( SpecialEvent_Task task ){
			CheckFullCompletition();
		}
		
		private void OnTask3Completed( SpecialEvent_Task task ){
			CheckFullCompletition();
		}
		#endregion
		/// <summary>
		/// Tiered events award the current tier's prize once, guarded by _tierPrizesClaimed, and
		/// then advance the tier. Untiered events unlock the theme, raise a saved completion
		/// counter and ask the logged-in client for a reward only from the second completion on; a
		/// count going from 1 to 2 is the first call that reaches the client.
		/// </summary>
		private void CheckFullCompletition() {
			if (AllTasksCompleted) {
				if( IsTieredEvent ){
					if( !_tierPrizesClaimed[TierLevel] ){
						UnlockCurrentTierPrize();
						UpdateTierOrCompleteEvent();
					}
				}
				else if (!_prizeClaimed) {
					// The user completed everything! let's hand out the prize!
					Singleton<ThemeManager>.Instance.UnlockTheme( "winterEvent" );
					int completionCount = SaveManager.Instance.GetInt( EventName + "_CompletionCount", 0);
					completionCount++;
					SaveManager.Instance.SetInt( EventName + "_CompletionCount", completionCount, false );
					if( this.IsLogEnabled() ){
						this.Log( string.Format( "Completed Fall Event.  Total event completions: {0})", completionCount ) );
					}
					if( completionCount > 1 ){
						MayhemSocialClient client = Singleton<NetworkClient>.Instance.MainLoggedInClient;
						if( client != null ){
							client.ProcessEventCompletionReward( this );
						}else{
							this.LogError( "The MayhemSocialCLient is somehow null.  Unable to award player thier even coins" );
						}
					}
					SaveManager.Instance.SetBool(EventName+"_TaskListEventOptions",true,true);
					Singleton<GameSignals>.Instance.SetEventOptionsState.Post(0,false);
					_prizeClaimed = true;
					SaveManager.Instance.SetBool( EventName + "_EventPrizeClaimed", _prizeClaimed, true );
					ClearBoardThemeAndUnlockStoreBoards();
				}
			}
			
		}

		/// <summary>
		/// Below tier four this calls IncrementTierLevelSaveOnly, and the live tasks change only
		/// when ResetAllTasksForNewTier runs. At tier four the event is wrapped up and the
		/// completion counter is set to 1.
		/// </summary>
		private void UpdateTierOrCompleteEvent(){
			if (TierLevel < TIER_FOUR) {
				IncrementTierLevelSaveOnly();
			} else {
				SaveManager.Instance.SetBool(EventName+"_TaskListEventOptions",true,true);
				Singleton<GameSignals>.Instance.SetEventOptionsState.Post(0,false);
				ClearBoardThemeAndUnlockStoreBoards();
				SaveManager.Instance.SetInt( EventName + "_CompletionCount", 1, false );
				
			}
		}

		/// <summary>
		/// Tiers 1 to 4 each unlock one reward and send one tracking event. Any other tier logs an
		/// error and returns before the claimed flag is set, so that prize stays unclaimed.
		/// </summary>
		private void UnlockCurrentTierPrize(){
			switch( TierLevel ){
				case 1 :
					Singleton<ThemeManager>.Instance.UnlockTileset("weCCTiles");
					RiverManager.Instance.SimpleTrackingEvent( RiverManager.CustomEvents.EVT_XMAS_TIER1_COMPLETION );
					break;
				case 2 :
					Singleton<ThemeManager>.Instance.UnlockTileset("weIceTiles");
					RiverManager.Instance.SimpleTrackingEvent( RiverManager.CustomEvents.EVT_XMAS_TIER2_COMPLETION );
					break;
				case 3:
					Singleton<ThemeManager>.Instance.UnlockTileset("weSnowTiles");
					RiverManager.Instance.SimpleTrackingEvent( RiverManager.CustomEvents.EVT_XMAS_TIER3_COMPLETION );
					break;
				case 4:
					Singleton<ThemeManager>.Instance.UnlockTheme( "winterEvent" );
					RiverManager.Instance.SimpleTrackingEvent( RiverManager.CustomEvents.EVT_XMAS_TIER4_COMPLETION );
					break;
				default:
				Debug.LogError(string.Format("Unable to unlock Winter Event Prize for Tier {0}",TierLevel));
				return;
			}
			
			_tierPrizesClaimed[TierLevel]	= true;
			SaveManager.Instance.SetBool( EventName + "_EventPrizeClaimed_" + TierLevel.ToString(), true, true );
		}

		/// <summary>
		/// Resets overrides only on the last captured board; when none was captured it just logs.
		/// </summary>
		public void ClearBoardThemeAndUnlockStoreBoards(){
			if( boardPainter != null ){
				boardPainter.Board.ResetOverrides();
			}else{
				if (this.IsLogEnabled ()) {
					this.LogInfo ("In FallEventEvent: boardPainter is null so no BoardPainter override was cancelled.");
				}
			}
		}

		/// <summary>
		/// Counts bonus-square use in tier 3, or in any tier when the event is untiered, adding
		/// count to the matching task; double and triple letter squares share one task. It also
		/// records each distinct match ID.
		/// </summary>
		private void OnSpecialBoardCellPlayed( SquareType type, int count, ScrabbleMatch match )
		{
			if (IsTieredEvent && TierLevel != 3) {
				return;
			}

			if( !DoesUserJoin() || !IsEventGoing ) {
				return;
			}
			string matchid = match.MatchID;
			
			switch( type ){
				case SquareType.squareDoubleLetter:
				case SquareType.squareTripleLetter:
					EventTasks[TASK_LETTERS_2X].AddProgress(count);
					break;
				case SquareType.squareDoubleWord:
					EventTasks[TASK_DOUBLE_WORDS].AddProgress(count);
					break;
				case SquareType.squareTripleWord:
					EventTasks[TASK_TRIPLE_WORDS].AddProgress(count);
					break;
			}

			// The whole list is rebuilt and saved each time a new ID arrives, joined by commas, so
			// IDs a and b give "a,b"; a known match skips the save.
			if( !_differentOnlineMatches.Contains(matchid)){
				_differentOnlineMatches.Add(matchid);
				string matches = string.Empty;
				int i = 0;
				foreach( string mid in _differentOnlineMatches ){
					matches += mid;
					if( i < _differentOnlineMatches.Count - 1 ){
						matches += ",";
					}
					i++;
				}
				SaveManager.Instance.SetString( EventName + "_Matches", matches, true );
			}

		}

		private void OnWordOfLengthXPlayed( int wordLength ){

			// Only track this in Tier 2
			if (TierLevel != TIER_TWO || !DoesUserJoin() || !IsEventGoing) {
				return;
			}

			// Lengths other than 2, 3 or 5 are ignored, and each qualifying word adds one.
			switch(wordLength){
			case 2:
				EventTasks[TASK_TWO_LETTER_WORDS].AddProgress(1);
				break;
			case 3:
				EventTasks[TASK_THREE_LETTER_WORDS].AddProgress(1);
				break;
			case 5:
				EventTasks[TASK_FIVE_LETTER_WORDS].AddProgress(1);
				break;
			}

		}

		private void OnBingoPlayed(){

			// Only track this in Tier 4
			if (TierLevel != TIER_FOUR || !DoesUserJoin() || !IsEventGoing) {
				return;
			}
			
			EventTasks[TASK_PLAY_BINGO].AddProgress(1);
		}
		
		private void OnPointsEarned( int pointsEarned ){
			// Only track this in Tier 1 and 4
			if (!DoesUserJoin() || !IsEventGoing) {
				return;
			}
			
			// Tier 1 adds the full score to the total. Tier 4 counts one turn for any score of 25
			// or more, so 24 adds nothing and 40 adds one.
			if ( TierLevel == TIER_ONE) {
				EventTasks[TASK_TOTAL_SCORE].AddProgress(pointsEarned);
			}
			else if( TierLevel == TIER_FOUR && pointsEarned >= 25){
				EventTasks[TASK_POINT_TURNS].AddProgress(1);
			}
		}

		private void OnWinAgainstHardAI(){
			if (TierLevel != TIER_FOUR || !DoesUserJoin() || !IsEventGoing) {
				return;
			}

			EventTasks[TASK_WIN_HARD_AI].AddProgress(1);
		}

		private void OnWinGame( OnlineMatch onlineMatch ){
			// Only track this in Tier 1
			if (TierLevel != TIER_ONE || !DoesUserJoin() || !IsEventGoing) {
				return;
			}

			// Finds the local user and counts a win when that user ranks first; a match with no
			// local online user is ignored.
			var user = onlineMatch.FindUser((ScrabbleUser scrabbleUser)=>{return scrabbleUser.IsLocal;}) as OnlineUser;
			if (user != null) {
				var ranking = ScrabblePlayerHelper.GetPlayersRanking(onlineMatch);
				if (ranking.First().Key == user) {
					// LocalUser won the match
					EventTasks[TASK_WIN_GAMES].AddProgress(1);
				}
			}
			
		}
		
		private void OnMatchCreated( MatchProperties properties ){
			// Only track this in Tier 1
			if (TierLevel != TIER_ONE || !DoesUserJoin() || !IsEventGoing) {
				return;
			}

			// Each created match counts as one started game.
			EventTasks[TASK_START_GAMES].AddProgress(1);

			
		}

		/// <summary>
		/// Guarded by _listenerSigned, so repeated calls never add duplicate listeners;
		/// RemoveTaskSignalsListeners must mirror every line here.
		/// </summary>
		public override void AddTaskSignalListeners(){
			if( !_listenerSigned ){
				_listenerSigned = true;
				Singleton<GameSignals>.Instance.SpecialBoardCellPlayed.AddListener( OnSpecialBoardCellPlayed );
				Singleton<GameSignals>.Instance.WordOfLengthXPlayed.AddListener( OnWordOfLengthXPlayed );
				Singleton<GameSignals>.Instance.BingoPlayed.AddListener( OnBingoPlayed );
				Singleton<GameSignals>.Instance.PointsEarned.AddListener( OnPointsEarned );
				Singleton<GameSignals>.Instance.WinAgainstHardAI.AddListener( OnWinAgainstHardAI );
				Singleton<GameSignals>.Instance.NewCompletedMatch.AddListener( OnWinGame );
				Singleton<EngineSignals>.Instance.MatchCreated.AddListener( OnMatchCreated );
				Task1Completed.AddListener( OnTask1Completed );
				Task2Completed.AddListener( OnTask2Completed );
				Task3Completed.AddListener( OnTask3Completed );
				
			}
		}

		public override void RemoveTaskSignalsListeners(){
			if( _listenerSigned ){
				// The flag is cleared first, so a later AddTaskSignalListeners can subscribe
				// again.
				_listenerSigned = false;
				
				Singleton<GameSignals>.Instance.SpecialBoardCellPlayed.RemoveListener( OnSpecialBoardCellPlayed );
				Singleton<GameSignals>.Instance.WordOfLengthXPlayed.RemoveListener( OnWordOfLengthXPlayed );
				Singleton<GameSignals>.Instance.BingoPlayed.RemoveListener( OnBingoPlayed );
				Singleton<GameSignals>.Instance.PointsEarned.RemoveListener( OnPointsEarned );
				Singleton<GameSignals>.Instance.WinAgainstHardAI.RemoveListener( OnWinAgainstHardAI );
				Singleton<GameSignals>.Instance.NewCompletedMatch.RemoveListener( OnWinGame );
				Singleton<EngineSignals>.Instance.MatchCreated.RemoveListener( OnMatchCreated );
				Task1Completed.RemoveListener( OnTask1Completed );
				Task2Completed.RemoveListener( OnTask2Completed );
				Task3Completed.RemoveListener( OnTask3Completed );
			}
		}

		/// <summary>
		/// Styles a board only for a match that is still running, or that finished within the
		/// event's dates, and stores the painter for ClearBoardThemeAndUnlockStoreBoards.
		/// </summary>
		public override void SetupAdditionalBoardParams( Widgets.Board board, Engine.Match match, ScrabbleMatch scrableMatch ){
			if( (board != null) && (scrableMatch != null) )
			{
				if(!scrableMatch.IsCompleted ||
				   scrableMatch.IsCompleted && IsDateEventInRange(scrableMatch.LastUpdateTime.ToDateTime()))
				{
					boardPainter = board.GetComponent<BoardPainter>();
					BoardStyle style = Singleton<ThemeManager>.Instance.GetEventBoardStyle( "winterEvent" );
					if (style != null)
						boardPainter.OverrideStyle = style;
				
					// In tier 3, walks a default 15×15 board and gives each bonus square a
					// highlight index: 1 double letter, 2 triple letter, 3 double word, 4 triple
					// word. The center at (7,7) and plain squares get none.
					if (TierLevel == TIER_THREE) {
						Elements.Board bd = new Elements.Board ();
						for (int row = 0; row < 15; row++) {
							for (int col = 0; col < 15; col++) {
								SquareType type = SquareType.squareNormal;
             
								// Point takes the column first, then the row.
								Utils.Point point = new Utils.Point (col, row);
								if (col == 7 && row == 7) {
									type = SquareType.squareCenter;
								} else {
									Elements.IBoardSquareProxy square = bd.GetBoardSquareProxy (point);
									if (square != null) {
										type = square.Type;
									}
								}
								switch (type) {
								case SquareType.squareDoubleLetter:
									board.SetSpecialTileIndex (point, 1);
									break;
								case SquareType.squareTripleLetter:
									board.SetSpecialTileIndex (point, 2);
									break;
								case SquareType.squareDoubleWord:
									board.SetSpecialTileIndex (point, 3);
									break;
								case SquareType.squareTripleWord:
									board.SetSpecialTileIndex (point, 4);
									break;
								default:
									break;
								}
							}
						}
					}
				}
			}
		}


		/// <summary>
		/// Returns a tier label plus the current tier's three progress values; for example, tier 2
		/// gives "Tier2" followed by the two-, three- and five-letter word counts. For any other
		/// tier, slots 1 to 3 stay null.
		/// </summary>
		public string[] GetProgressTelemetry(){
			string[] progress = new string[4];
			string tier = "TierX";
			progress [0] = tier.Replace ("X", TierLevel.ToString ());
			switch (TierLevel) {
			case 1:
				progress [1] = EventTasks [TASK_START_GAMES].CurrentProgress.ToString ();
				progress [2] = EventTasks [TASK_WIN_GAMES].CurrentProgress.ToString ();
				progress [3] = EventTasks [TASK_TOTAL_SCORE].CurrentProgress.ToString ();
				break;
			case 2:
				progress [1] = EventTasks [TASK_TWO_LETTER_WORDS].CurrentProgress.ToString ();
				progress [2] = EventTasks [TASK_THREE_LETTER_WORDS].CurrentProgress.ToString ();
				progress [3] = EventTasks [TASK_FIVE_LETTER_WORDS].CurrentProgress.ToString ();
				break;
			case 3:
				progress [1] = EventTasks [TASK_LETTERS_2X].CurrentProgress.ToString ();
				progress [2] = EventTasks [TASK_DOUBLE_WORDS].CurrentProgress.ToString ();
				progress [3] = EventTasks [TASK_TRIPLE_WORDS].CurrentProgress.ToString ();
				break;
			case 4:
				progress [1] = EventTasks [TASK_WIN_HARD_AI].CurrentProgress.ToString ();
				progress [2] = EventTasks [TASK_POINT_TURNS].CurrentProgress.ToString ();
				progress [3] = EventTasks [TASK_PLAY_BINGO].CurrentProgress.ToString ();
				break;
			}
			return progress;
		}

	}
}
