/*
 * Turns AudioSignals into named sounds on the IAudioPlayer taken from GlobalContext. Initialize
 * subscribes one handler per signal and Shutdown removes the same set, so a new signal needs a
 * line in both. Tile and score sounds play only while IsInGameScene holds, which depends on the
 * parent window's state and on screen orientation. UI sounds and the shuffle sound play
 * everywhere. The sound names are keys that AudioPlayerImplementation registers in its clip
 * dictionary.
 */
using cyteria.bellevo.framework;
using UnityEngine;

namespace Audio
{
	/// <summary>
	/// Makes audio listener to your game.
	/// </summary>
	public class AudioEventsListener : Singleton<AudioEventsListener>, IInitializable, ILoggable
	{
		/// <summary>
		/// Assigned in Initialize, which has to run before any signal fires, because every handler
		/// plays through it.
		/// </summary>
		private IAudioPlayer _audioPlayer;

		/// <summary>
		/// Cached lookup of the window named "ParentWindow".
		/// </summary>
		private ParentWindowView _parentWindow;

		//-----------------------------------------------------
		/// <summary>
		/// Check is inside game scene (or chat, or dictionary, whatever you've placed into this flag).
		/// </summary>
		public bool IsInGameScene
		{
			get
			{
				// The lookup repeats on each read until the window is found, and after that the
				// cached view is used.
				if (_parentWindow == null)
				{
					_parentWindow = ViewManager.Instance.GetWindow("ParentWindow") as ParentWindowView;
				}
				if (_parentWindow != null)
				{
					// In landscape, the dictionary or chat view also counts as the game scene,
					// while in portrait only the game window does.
					if (DisplayManager.Instance.IsLandscape)
					{
						return _parentWindow.IsInGameWindow || _parentWindow.IsInDictionaryOrChat;
					}
					return _parentWindow.IsInGameWindow;
				}
				// With no parent window, the gated tile and score sounds stay silent.
				return false;
			}
		}

		//-----------------------------------------------------
		public void Initialize(InstanceInitializedCallback initializedCallback = null)
		{
			_audioPlayer = GlobalContext.Get().GetInstance<IAudioPlayer>();

			// Each AddListener here is matched by a RemoveListener in Shutdown with the same
			// handler.
			Singleton<AudioSignals>.Instance.Click.AddListener(OnClick);
			Singleton<AudioSignals>.Instance.PopupClose.AddListener(OnPopupClose);
			Singleton<AudioSignals>.Instance.Button.AddListener(OnButton);
			Singleton<AudioSignals>.Instance.ButtonYes.AddListener(OnButtonYes);
			Singleton<AudioSignals>.Instance.ButtonNo.AddListener(OnButtonNo);
			Singleton<AudioSignals>.Instance.Slide.AddListener(OnSlide);
			Singleton<AudioSignals>.Instance.SliderValue.AddListener(OnSliderValue);
			Singleton<AudioSignals>.Instance.SliderOn.AddListener(OnSliderOn);
			Singleton<AudioSignals>.Instance.SliderOff.AddListener(OnSliderOff);
			Singleton<AudioSignals>.Instance.TileToBoard.AddListener(OnTilePlacedOnBoard);
			Singleton<AudioSignals>.Instance.TileFromBoard.AddListener(OnTilePickedUpFromBoard);
			Singleton<AudioSignals>.Instance.TileFromRack.AddListener(OnTileMovedFromRack);
			Singleton<AudioSignals>.Instance.TileToRack.AddListener(OnTileMovedToRack);
			Singleton<AudioSignals>.Instance.ShuffleTiles.AddListener(OnShuffleTiles);
			Singleton<AudioSignals>.Instance.ScoreRewardWord.AddListener(OnScoreRewardWord);
			Singleton<AudioSignals>.Instance.ScoreRewardLetter.AddListener(OnScoreRewardLetter);
			Singleton<AudioSignals>.Instance.ScoreRewardBingo.AddListener(OnScoreRewardBingo);
			Singleton<AudioSignals>.Instance.ScoreCounter.AddListener(OnScoreCounter);
			Singleton<AudioSignals>.Instance.GameEndReward.AddListener(OnGameEndReward);

			// The callback fires synchronously once every listener has been added.
			if (initializedCallback != null)
			{
				initializedCallback(this);
			}
		}

		//-----------------------------------------------------
		public override void Shutdown()
		{
			// Base shutdown runs first, then the handlers are detached.
			base.Shutdown();

			Singleton<AudioSignals>.Instance.Click.RemoveListener(OnClick);
			Singleton<AudioSignals>.Instance.PopupClose.RemoveListener(OnPopupClose);
			Singleton<AudioSignals>.Instance.Button.RemoveListener(OnButton);
			Singleton<AudioSignals>.Instance.ButtonYes.RemoveListener(OnButtonYes);
			Singleton<AudioSignals>.Instance.ButtonNo.RemoveListener(OnButtonNo);
			Singleton<AudioSignals>.Instance.Slide.RemoveListener(OnSlide);
			Singleton<AudioSignals>.Instance.SliderValue.RemoveListener(OnSliderValue);
			Singleton<AudioSignals>.Instance.SliderOn.RemoveListener(OnSliderOn);
			Singleton<AudioSignals>.Instance.SliderOff.RemoveListener(OnSliderOff);
			Singleton<AudioSignals>.Instance.TileToBoard.RemoveListener(OnTilePlacedOnBoard);
			Singleton<AudioSignals>.Instance.TileFromBoard.RemoveListener(OnTilePickedUpFromBoard);
			Singleton<AudioSignals>.Instance.TileFromRack.RemoveListener(OnTileMovedFromRack);
			Singleton<AudioSignals>.Instance.TileToRack.RemoveListener(OnTileMovedToRack);
			Singleton<AudioSignals>.Instance.ShuffleTiles.RemoveListener(OnShuffleTiles);
			Singleton<AudioSignals>.Instance.ScoreRewardWord.RemoveListener(OnScoreRewardWord);
			Singleton<AudioSignals>.Instance.ScoreRewardLetter.RemoveListener(OnScoreRewardLetter);
			Singleton<AudioSignals>.Instance.ScoreRewardBingo.RemoveListener(OnScoreRewardBingo);
			Singleton<AudioSignals>.Instance.ScoreCounter.RemoveListener(OnScoreCounter);
			Singleton<AudioSignals>.Instance.GameEndReward.RemoveListener(OnGameEndReward);
		}

		//-----------------------------------------------------
		private void OnClick()
		{
			// The name must match a key registered by
			// AudioPlayerImplementation.FillClipDictionary.
			_audioPlayer.PlaySound("click_sound");
		}

		//-----------------------------------------------------
		private void OnPopupClose()
		{
			_audioPlayer.PlaySound("popup_close_sound");
		}

		//-----------------------------------------------------
		private void OnButton()
		{
			_audioPlayer.PlaySound("button_sound");
		}

		//-----------------------------------------------------
		private void OnButtonYes()
		{
			_audioPlayer.PlaySound("button_yes_sound");
		}

		//-----------------------------------------------------
		private void OnButtonNo()
		{
			_audioPlayer.PlaySound("button_no_sound");
		}

		private void OnSlide()
		{
			_audioPlayer.PlaySound("slide_sound");
		}

		private void OnSliderValue()
		{
			_audioPlayer.PlaySound("slider_value_sound");
		}

		private void OnSliderOn()
		{
			_audioPlayer.PlaySound("slider_on_sound");
		}

		private void OnSliderOff()
		{
			_audioPlayer.PlaySound("slider_off_sound");
		}

		//-----------------------------------------------------
		private void OnTilePlacedOnBoard()
		{
			// allowDuplicate lets drops that follow each other quickly overlap instead of being
			// dropped.
			if (IsInGameScene)
			{
				_audioPlayer.PlaySound("tile_drop_board_sound", allowDuplicate: true);
			}
		}

		//-----------------------------------------------------
		private void OnTilePickedUpFromBoard()
		{
			if (IsInGameScene)
			{
				// Uses the default allowDuplicate of false.
				_audioPlayer.PlaySound("tile_pickup_board_sound");
			}
		}

		//-----------------------------------------------------
		private void OnTileMovedFromRack()
		{
			if (IsInGameScene)
			{
				_audioPlayer.PlaySound("tile_pickup_rack_sound");
			}
		}

		//-----------------------------------------------------
		private void OnTileMovedToRack()
		{
			if (IsInGameScene)
			{
				_audioPlayer.PlaySound("tile_drop_rack_sound", allowDuplicate: true);
			}
		}

		//-----------------------------------------------------
		private void OnShuffleTiles()
		{
			// Random.Range gives a value from 0 to 1 that is rounded to 0 or 1. A value of 0.3
			// gives 0 and the first clip, and 0.8 gives 1 and the second.
			var index = Mathf.RoundToInt(Random.Range(0.0f, 1.0f));
			// Unlike the other tile sounds, the shuffle sound is not gated by IsInGameScene.
			_audioPlayer.PlaySound(index == 0 ? "tile_shuffle1_sound" : "tile_shuffle2_sound");
		}

		//-----------------------------------------------------
		private void OnScoreRewardWord()
		{
			if (IsInGameScene)
			{
				_audioPlayer.PlaySound("score_reward_word_sound");
			}
		}

		//-----------------------------------------------------
		private void OnScoreRewardLetter()
		{
			if (IsInGameScene)
			{
				_audioPlayer.PlaySound("score_reward_letter_sound");
			}
		}

		//-----------------------------------------------------
		private void OnScoreRewardBingo()
		{
			if (IsInGameScene)
			{
				_audioPlayer.PlaySound("score_reward_bingo_sound");
			}
		}

		//-----------------------------------------------------
		private void OnScoreCounter()
		{
			if (IsInGameScene)
			{
				// allowDuplicate lets rapid counter ticks overlap.
				_audioPlayer.PlaySound("score_counter_sound", allowDuplicate: true);
			}
		}

		//-----------------------------------------------------
		private void OnGameEndReward()
		{
			if (IsInGameScene)
			{
				_audioPlayer.PlaySound("game_end_reward_sound");
			}
		}
	}
}
