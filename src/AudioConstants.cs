/// <summary>
/// Collects the string identifiers of the game's sounds as public constants, plus private enums
/// that number audio events and their parameters: barrel action, reward type, switch state, tile
/// surface, transition direction and transition focus. Nested and private, those enums are
/// reachable only from inside this class. The constants are compile-time values copied into the
/// code that reads them, so code in another assembly keeps an old value until it is rebuilt.
/// </summary>
public static class AudioConstants
{

	public const string TilePickupBoardSoundId = "tile_pickup_board_sound";
	public const string TileDropBoardSoundId = "tile_drop_board_sound";
	public const string TilePickupRackSoundId = "tile_pickup_rack_sound";
	public const string TileDropRackSoundId = "tile_drop_rack_sound";
	public const string TileShuffle1SoundId = "tile_shuffle1_sound";
	public const string TileShuffle2SoundId = "tile_shuffle2_sound";
	public const string ScoreRewardBingoSoundId = "score_reward_bingo_sound";
	public const string ScoreCounterSoundId = "score_counter_sound";
	public const string GameEndRewardSoundId = "game_end_reward_sound";
	public const string ScoreRewardWordSoundId = "score_reward_word_sound";
	public const string ScoreRewardLetterSoundId = "score_reward_letter_sound";
	/// <summary>
	/// Its value breaks the lower snake_case pattern of the other ids and equals the constant's own
	/// name, so anything matching on it must use that exact text.
	/// </summary>
	public const string MusicSoundId = "MusicSoundId";
	public const string PopupCloseSoundId="popup_close_sound";
	public const string ButtonSoundId = "button_sound";
	public const string ButtonYesSoundId = "button_yes_sound";
	public const string ButtonNoSoundId = "button_no_sound";
	public const string MoveButtonSoundId = "move_button_sound";
	public const string SliderValueSoundId = "slider_value_sound";
	public const string SliderOnSoundId = "slider_on_sound";
	public const string SliderOffSoundId = "slider_off_sound";
	public const string SlideSoundId = "slide_sound";
	public const string ClickSoundId = "click_sound";
	
	/// <summary>
	/// Members without an explicit value number upward from zero, kTilePickup = 0 through
	/// kStartNewGame = 14.
	/// </summary>
	private enum AudioEvents
	{
		kTilePickup,
		kTileDrop,
		kTileShuffle,
		kScoreRewards,
		kScoreCounterStart,
		kScoreCounterStop,
		kGameEndRewards,
		kFEBarrel,
		kFESoftkey,
		kFESwitch,
		kFESlideTransition,
		kFESlideAnimSettings,
		kStartMusic,           // Turns on the background music.
		kStopMusic,            // Turns off the background music.
		kStartNewGame,         // Called when a new game is started. This will clear the counter for FE animation.
		/// <summary>
		/// Explicit values start here; 15 follows straight on from kStartNewGame = 14, so adding a
		/// member above this line would make two members share a value.
		/// </summary>
		kPauseAudioForInterrupt = 15,	//For pausing audio for 3rd party audio
		kResumeAudioFromInterrupt = 16,	//For resuming audio from 3rd party audio
		kOnLifeCycleResume = 17,
	 	kOnLifeCycleFocusGained = 18,
	 	kOnLifeCycleStart = 19,
		kOnLifeCycleFocusLost = 20,
		kOnLifeCyclePause = 21,
		kOnLifeCycleExit = 22,	
		kUpdateOtherAudioPlaybackState = 23 //For updating playback state when the other audio overlaps
	};

	private enum BarrelParam
	{
		kOpen,
		kSwipe,
		kClose
	}

	private enum RewardType
	{
		kDLetter,
		kTLetter,
		kDWord,
		kTWord,
		kBingo
	}

	private enum SwitchParam
	{
		kOff,
		kOn
	}

	private enum TileSurfaceParam
	{
		kBoard,
		kRack
	}

	private enum TransitionSoundDirection
	{
		kUp,
		kRight,
		kDown,
		kLeft
	}

	private enum TransitionSoundFocus
	{
		kGameSceneIn,
		kGameSceneOut,
		kGameScenePrevNext,
		kElse
	}
}
