using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the game's clips by name on a pool of audio sources: one source per looping or music
/// clip, and spare sources for short effects. Volumes (0..1) are kept in prefs as "SoundVolume"
/// and "MusicVolume" percentages.
/// </summary>
public class AudioPoolSystem : MonoBehaviour, ILoggable
{
	private const string SOUND_VOLUME_KEY = "SoundVolume";
	private const string MUSIC_VOLUME_KEY = "MusicVolume";
	private const int DEFAULT_VOLUME_PERCENT = 100;

	/// <summary>
	/// Sent once the pool is ready, on the first frame after it was added.
	/// </summary>
	public event Action OnInitialized;

	[Inject]
	public ILocalPrefs LocalPrefs { get; set; }

	private readonly Dictionary<string, AudioClip> _clips = new Dictionary<string, AudioClip>();
	private readonly HashSet<string> _musicClips = new HashSet<string>();
	private readonly Dictionary<string, List<AudioSource>> _playing = new Dictionary<string, List<AudioSource>>();
	private readonly List<AudioSource> _sources = new List<AudioSource>();

	private float _sfxVolume = 1f;
	private float _musicVolume = 1f;

	private void Start()
	{
		LoadOptionsFromLocalPrefs();

		if (OnInitialized != null)
		{
			OnInitialized();
		}
	}

	/// <summary>
	/// Registers clip under name; music clips follow the music volume, the others the effects
	/// volume.
	/// </summary>
	public void AddClip(string name, AudioClip clip, bool music = false)
	{
		_clips[name] = clip;

		if (music)
		{
			_musicClips.Add(name);
		}
		else
		{
			_musicClips.Remove(name);
		}
	}

	/// <summary>
	/// Without allowDuplicate a clip already playing is not started again.
	/// </summary>
	public void PlaySound(string name, bool loop = false, bool allowDuplicate = false)
	{
		AudioClip clip;
		if (string.IsNullOrEmpty(name) || !_clips.TryGetValue(name, out clip) || clip == null)
		{
			if (this.IsLogEnabled())
			{
				this.LogWarning("AudioPoolSystem: no clip named " + name);
			}
			return;
		}

		List<AudioSource> playing = GetPlaying(name);
		playing.RemoveAll(source => source == null || (!source.loop && !source.isPlaying));

		if (!allowDuplicate && playing.Count > 0)
		{
			return;
		}

		AudioSource audioSource = GetFreeSource();
		audioSource.clip = clip;
		audioSource.loop = loop;
		audioSource.volume = _musicClips.Contains(name) ? _musicVolume : _sfxVolume;
		audioSource.Play();
		playing.Add(audioSource);
	}

	public void StopSound(string name)
	{
		List<AudioSource> playing;
		if (string.IsNullOrEmpty(name) || !_playing.TryGetValue(name, out playing))
		{
			return;
		}

		foreach (AudioSource audioSource in playing)
		{
			if (audioSource != null)
			{
				audioSource.Stop();
				audioSource.loop = false;
				audioSource.clip = null;
			}
		}

		playing.Clear();
	}

	public void SetSFXVolume(float volume)
	{
		_sfxVolume = Mathf.Clamp01(volume);
		ApplyVolumes();
		SaveVolume(SOUND_VOLUME_KEY, _sfxVolume);
	}

	public float GetSFXVolume()
	{
		return _sfxVolume;
	}

	public void SetMusicVolume(float volume)
	{
		_musicVolume = Mathf.Clamp01(volume);
		ApplyVolumes();
		SaveVolume(MUSIC_VOLUME_KEY, _musicVolume);
	}

	public float GetMusicVolume()
	{
		return _musicVolume;
	}

	public void LoadOptionsFromLocalPrefs()
	{
		if (LocalPrefs != null)
		{
			_sfxVolume = Mathf.Clamp01(LocalPrefs.GetInt(SOUND_VOLUME_KEY, DEFAULT_VOLUME_PERCENT) / 100f);
			_musicVolume = Mathf.Clamp01(LocalPrefs.GetInt(MUSIC_VOLUME_KEY, DEFAULT_VOLUME_PERCENT) / 100f);
		}

		ApplyVolumes();
	}

	private void SaveVolume(string key, float volume)
	{
		if (LocalPrefs != null)
		{
			LocalPrefs.SetInt(key, Mathf.RoundToInt(volume * 100f), true);
		}
	}

	private void ApplyVolumes()
	{
		foreach (KeyValuePair<string, List<AudioSource>> pair in _playing)
		{
			float volume = _musicClips.Contains(pair.Key) ? _musicVolume : _sfxVolume;
			foreach (AudioSource audioSource in pair.Value)
			{
				if (audioSource != null)
				{
					audioSource.volume = volume;
				}
			}
		}
	}

	private List<AudioSource> GetPlaying(string name)
	{
		List<AudioSource> playing;
		if (!_playing.TryGetValue(name, out playing))
		{
			playing = new List<AudioSource>();
			_playing[name] = playing;
		}

		return playing;
	}

	/// <summary>
	/// A source that is neither playing nor holding a loop; a new one when all are busy.
	/// </summary>
	private AudioSource GetFreeSource()
	{
		foreach (AudioSource audioSource in _sources)
		{
			if (audioSource != null && !audioSource.isPlaying && !audioSource.loop && !IsHeld(audioSource))
			{
				return audioSource;
			}
		}

		AudioSource newSource = gameObject.AddComponent<AudioSource>();
		newSource.playOnAwake = false;
		_sources.Add(newSource);
		return newSource;
	}

	private bool IsHeld(AudioSource audioSource)
	{
		foreach (List<AudioSource> playing in _playing.Values)
		{
			if (playing.Contains(audioSource) && audioSource.loop)
			{
				return true;
			}
		}

		return false;
	}
}
