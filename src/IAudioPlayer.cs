/*
 * Initializable contract for playing and stopping named sounds, with separate effect and music
 * volumes restorable from local prefs.
 */
using UnityEngine;
using cyteria.bellevo.framework;

public interface IAudioPlayer : IInitializable
{
	void PlaySound(string name, bool loop = false, bool allowDuplicate = false);
	void StopSound(string name);
	
	void SetSFXVolume(float volume);
	void SetMusicVolume(float volume);
	float GetSFXVolume();
	float GetMusicVolume();
	void LoadOptionsFromLocalPrefs();
}
