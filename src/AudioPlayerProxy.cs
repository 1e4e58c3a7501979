/*
 * IAudioPlayer that sets up the audio prefab and forwards every playback and volume call to the
 * AudioPoolSystem of the spawned AudioPlayerImplementation. Initialize loads the prefab from
 * Resources, instantiates it, parents it under "_Systems" and injects dependencies. Each failed
 * step logs and throws AudioPlayerProxyException. Setup finishes later: the caller's callback runs
 * only when the implementation raises OnInitialized.
 */
using System;
using System.Runtime.Serialization;
using cyteria.bellevo.framework;
using UnityEngine;

/// <summary>
/// Thrown by AudioPlayerProxy.Initialize when any setup step fails.
/// </summary>
[Serializable]
public class AudioPlayerProxyException : Exception
{
	public AudioPlayerProxyException()
	{
	}

	public AudioPlayerProxyException(string message) : base(message)
	{
	}

	public AudioPlayerProxyException(string message, Exception innerException) : base(message, innerException)
	{
	}

	/// <summary>
	/// Serialization constructor used by the Serializable attribute.
	/// </summary>
	private AudioPlayerProxyException(SerializationInfo info, StreamingContext context) : base(info, context)
	{
	}
}

public class AudioPlayerProxy : IAudioPlayer, ILoggable, IInitializable
{
	private AudioPlayerImplementation _audioPlayer;

	/// <summary>
	/// Kept until OnAudioPlayerInitialized, which passes this proxy to it.
	/// </summary>
	private InstanceInitializedCallback _initializedCallback;

	public void Initialize(InstanceInitializedCallback initializedCallback = null)
	{
		_initializedCallback = initializedCallback;

		// The cast yields null when the asset is missing or is not a GameObject.
		var audioPrefab = Resources.Load(AudioPlayerImplementation.AUDIO_POOL_PREFAB_NAME) as GameObject;

		if (audioPrefab == null)
		{
			var message = "AudioPoolSystem prefab loading failed!";
			this.LogError(message);
			throw new AudioPlayerProxyException(message);
		}

		var audioGameObject = UnityEngine.Object.Instantiate(audioPrefab);

		if (audioGameObject == null)
		{
			var message = "Audio system scene object was not created!";
			this.LogError(message);
			throw new AudioPlayerProxyException(message);
		}

		var systemsGameObject = GameObject.Find("_Systems");

		if (systemsGameObject == null)
		{
			var message = "Audio system scene object can't be attached. _System not found!";
			this.LogError(message);
			throw new AudioPlayerProxyException(message);
		}

		// Passing false keeps the prefab's local transform values under the new parent.
		audioGameObject.transform.SetParent(systemsGameObject.transform, false);
		_audioPlayer = audioGameObject.GetComponent<AudioPlayerImplementation>();
		GlobalContext.Get().Injector.Inject(_audioPlayer);
		// Subscribing after Instantiate is enough, since the implementation's Start, which leads
		// to OnInitialized, runs later.
		_audioPlayer.OnInitialized += OnAudioPlayerInitialized;
	}

	private void OnAudioPlayerInitialized()
	{
		if (_initializedCallback != null)
		{
			_initializedCallback(this);
		}
	}

	/// <summary>
	/// The forwarders need initialization to have finished, because audioPoolSystem is created in
	/// the implementation's Start.
	/// </summary>
	public void PlaySound(string name, bool loop = false, bool allowDuplicate = false)
	{
		_audioPlayer.audioPoolSystem.PlaySound(name, loop, allowDuplicate);
	}

	public void StopSound(string name)
	{
		_audioPlayer.audioPoolSystem.StopSound(name);
	}

	public void SetSFXVolume(float volume)
	{
		_audioPlayer.audioPoolSystem.SetSFXVolume(volume);
	}

	public void SetMusicVolume(float volume)
	{
		_audioPlayer.audioPoolSystem.SetMusicVolume(volume);
	}

	public float GetSFXVolume()
	{
		return _audioPlayer.audioPoolSystem.GetSFXVolume();
	}

	public float GetMusicVolume()
	{
		return _audioPlayer.audioPoolSystem.GetMusicVolume();
	}

	public void LoadOptionsFromLocalPrefs()
	{
		_audioPlayer.audioPoolSystem.LoadOptionsFromLocalPrefs();
	}

}
