/*
 * MonoBehaviour on the audio prefab that holds the inspector-assigned clips and registers them
 * under string keys in an AudioPoolSystem. Start creates the pool on this GameObject. When the
 * pool reports it is ready, the clips are registered and then OnInitialized fires, so subscribers
 * only see a filled dictionary. The one music clip is picked by a build-define flag.
 */
using System;
using cyteria.bellevo.framework;
using Game;
using UnityEngine;

public class AudioPlayerImplementation : MonoBehaviour, ILoggable
{
	/// <summary>
	/// Resources path that AudioPlayerProxy loads and instantiates.
	/// </summary>
	public const string AUDIO_POOL_PREFAB_NAME = "Prefabs/Audio/AudioSystem";

	/// <summary>
	/// Assigned in the inspector. Each clip is registered in FillClipDictionary under a fixed key.
	/// </summary>
	public AudioClip _clickClip;
	public AudioClip _slideClip;
	public AudioClip _sliderValueClip;
	public AudioClip _sliderOnClip;
	public AudioClip _sliderOffClip;
	public AudioClip _tileShuffle1Clip;
	public AudioClip _tileShuffle2Clip;
	public AudioClip _tilePickupBoardClip;
	public AudioClip _tileDropBoardClip;
	public AudioClip _tilePickupRackClip;
	public AudioClip _tileDropRackClip;
	public AudioClip _scoreRewardBingoClip;
	public AudioClip _scoreRewardWordClip;
	public AudioClip _scoreRewardLetterClip;
	public AudioClip _scoreCountClip;
	public AudioClip _gameEndRewardClip;
	public AudioClip _buttonClickClip;
	public AudioClip _buttonYesClickClip;
	public AudioClip _buttonNoClickClip;
	public AudioClip _moveButtonClickClip;
	public AudioClip _popupCloseClip;

	//  Music
	public AudioClip _musicRalreliaClip;
	public AudioClip _musicCalvirelClip;

	/// <summary>
	/// AudioPlayerProxy subscribes to this to learn when playback is usable.
	/// </summary>
	public Action OnInitialized;

	public AudioPoolSystem audioPoolSystem { get; set; }

	private void Start()
	{
		// The pool is created as a component on this GameObject, and its OnInitialized starts the
		// clip registration.
		audioPoolSystem = GlobalContext.Get().NewInstanceMonoBehaviour<AudioPoolSystem>(gameObject);
		audioPoolSystem.OnInitialized += AudioPoolSystemInitialized;
	}

	private void AudioPoolSystemInitialized()
	{
		FillClipDictionary();
		// Raised after FillClipDictionary, so listeners see every key in place.
		OnInitialized();
	}

	private void FillClipDictionary()
	{
		audioPoolSystem.AddClip("click_sound", _clickClip);
		audioPoolSystem.AddClip("slide_sound", _slideClip);
		audioPoolSystem.AddClip("slider_value_sound", _sliderValueClip);
		audioPoolSystem.AddClip("slider_on_sound", _sliderOnClip);
		audioPoolSystem.AddClip("slider_off_sound", _sliderOffClip);
		audioPoolSystem.AddClip("tile_shuffle1_sound", _tileShuffle1Clip);
		audioPoolSystem.AddClip("tile_shuffle2_sound", _tileShuffle2Clip);
		audioPoolSystem.AddClip("tile_pickup_board_sound", _tilePickupBoardClip);
		audioPoolSystem.AddClip("tile_drop_board_sound", _tileDropBoardClip);
		audioPoolSystem.AddClip("tile_pickup_rack_sound", _tilePickupRackClip);
		audioPoolSystem.AddClip("tile_drop_rack_sound", _tileDropRackClip);
		audioPoolSystem.AddClip("score_reward_bingo_sound", _scoreRewardBingoClip);
		audioPoolSystem.AddClip("score_reward_word_sound", _scoreRewardWordClip);
		audioPoolSystem.AddClip("score_reward_letter_sound", _scoreRewardLetterClip);
		audioPoolSystem.AddClip("score_counter_sound", _scoreCountClip);
		audioPoolSystem.AddClip("game_end_reward_sound", _gameEndRewardClip);
		audioPoolSystem.AddClip("button_sound", _buttonClickClip);
		audioPoolSystem.AddClip("button_yes_sound", _buttonYesClickClip);
		audioPoolSystem.AddClip("button_no_sound", _buttonNoClickClip);
		audioPoolSystem.AddClip("move_button_sound", _moveButtonClickClip);
		audioPoolSystem.AddClip("popup_close_sound", _popupCloseClip);

		// At most one clip is registered as "MusicSoundId"; if neither flag is set, no music key
		// is added.
		if (DefineConstants.IsRalrelia)
		{
			audioPoolSystem.AddClip("MusicSoundId", _musicRalreliaClip, true);
		}
		else if (DefineConstants.IsCalvirel)
		{
			audioPoolSystem.AddClip("MusicSoundId", _musicCalvirelClip, true);
		}
	}
}
