using Game;
using Network;
using System;
using System.Collections.Generic;
using UnityEngine;
using Utils;

/// <summary>
/// Provides methods to ensure environment consistency and handle
/// environment switching between different builds.
/// </summary>
public static class EnvironmentConsistency {

	/// <summary>
	/// Key used to store environment info in PlayerPrefs.
	/// </summary>
	private static readonly string ENVIRONMENT = "ENVIRONMENT";

	/// <summary>
	/// Resets cached data to ensure clean state when environment changes.
	/// </summary>
	private static void ResetCached() {
		
		// Clear user cache
		UserCache.ClearCache();
		
		// Create empty match list
		List<MayhemMatch> mayhemMatches = new List<MayhemMatch>();

		// Reset cached matches for each platform
		Game.Serializer.SerializeMayhemMatches(MatchMode.gameModeOnlineFacebook, mayhemMatches, mayhemMatches);
		// The same empty list is passed for both match collections, so each platform's cached
		// matches are cleared.
		Game.Serializer.SerializeMayhemMatches(MatchMode.gameModeOnlineOrigin, mayhemMatches, mayhemMatches);
		Game.Serializer.SerializeMayhemMatches(MatchMode.gameModeOnlineStart, mayhemMatches, mayhemMatches);
	}

	/// <summary>
	/// Checks if environment has been updated by comparing stored version.
	/// </summary>
	/// <returns>True if environment was updated and should be updated in PlayerPrefs, False otherwise.</returns>
	private static bool IsEnvironmentUpdated() {
		
		// Generate current environment key
		string key = Brand.Calvirel.ToString() + "_" + Game.Environment.Live.ToString();
		
		// Check if stored key matches current environment
		if (!key.Equals(PlayerPrefs.GetString(ENVIRONMENT, String.Empty))) {
			// Stores the new key before cleanup, so the reset runs once per environment change and
			// not on every launch.
			PlayerPrefs.SetString(ENVIRONMENT, key);
			// On first launch nothing is stored, so the key differs and the cache is also reset
			// then.
			return true;
		}

		return false;
	}

	/// <summary>
	/// Checks for environment changes and performs necessary cleanup.
	/// </summary>
	public static void Check() {
		
		// Reset cache if environment has changed
		if (IsEnvironmentUpdated()) {
			// Must run before cached users or matches are read, so data from another build's
			// environment is never loaded.
			ResetCached();
		}
	}
}
