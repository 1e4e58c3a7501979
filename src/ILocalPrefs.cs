/*
 * Contract for small typed values that persist between sessions, stored under string keys. Every
 * getter takes a default to return for a missing key, and every setter has a save flag. Each type
 * has a plain and a Shared form of its getter and setter, and keys are checked and deleted
 * separately for the two forms. DeleteAll and Save have no Shared counterpart.
 */
using System;

/// <summary>
/// Wrapper for platform's implementations of local storage for quickly 
/// saving simply data for the next session.
/// </summary>
public interface ILocalPrefs
{
    int GetInt(string key, int defaultValue = 0);
    int GetSharedInt(string key, int defaultValue = 0);
    /// <summary>
    /// save defaults to true; passing false lets a caller set several values and then call Save
    /// once.
    /// </summary>
    void SetInt(string key, int value, bool save = true);
    void SetSharedInt(string key, int value, bool save = true);

    long GetLong(string key, long defaultValue = 0);
    long GetSharedLong(string key, long defaultValue = 0);
    void SetLong(string key, long value, bool save = true);
    void SetSharedLong(string key, long value, bool save = true);

	bool GetBool(string key, bool defaultValue = false);
	bool GetSharedBool(string key, bool defaultValue = false);
	void SetBool(string key, bool value , bool save = true);
	void SetSharedBool(string key, bool value , bool save = true);

	float GetFloat(string key, float defaultValue = 0);
	float GetSharedFloat(string key, float defaultValue = 0);
	void SetFloat(string key, float value , bool save = true);
    void SetSharedFloat(string key, float value, bool save = true);

	string GetString(string key, string defaultValue = "");
    string GetSharedString(string key, string defaultValue = "");
    void SetString(string key, string value, bool save = true);
    void SetSharedString(string key, string value, bool save = true);

	/// <summary>
	/// The constraint struct, IComparable, IConvertible, IFormattable is the usual way to admit
	/// enum types, though primitive numeric structs such as int also satisfy it.
	/// </summary>
	T GetEnum<T>(string key, T defaultValue) where T : struct, IComparable, IConvertible, IFormattable;
	T GetSharedEnum<T>(string key, T defaultValue) where T : struct, IComparable, IConvertible, IFormattable;
	void SetEnum<T>(string key, T value, bool save = true) where T : struct, IComparable, IConvertible, IFormattable;
	void SetSharedEnum<T>(string key, T value, bool save = true) where T : struct, IComparable, IConvertible, IFormattable;

	bool HasKey(string key);
	bool HasSharedKey(string key);
	void DeleteKey(string key , bool save = true);
	void DeleteSharedKey(string key, bool save = true);
	void DeleteAll(bool save = true);

	void Save();

	void SetPlayerId(string playerId);
}
