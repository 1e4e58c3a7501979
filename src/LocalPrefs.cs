using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// ILocalPrefs over PlayerPrefs. Shared keys live apart from the plain ones; longs are kept as
/// text and bools as 0 or 1. With save, each change is written to storage at once.
/// </summary>
public class LocalPrefs : ILocalPrefs
{
    /// <summary>
    /// Shared keys are stored under this prefix, e.g. "Sound" becomes "Shared.Sound", so they never
    /// clash with a plain key of the same name.
    /// </summary>
    private const string SHARED_PREFIX = "Shared.";

    public int GetInt(string key, int defaultValue = 0)
    {
        return PlayerPrefs.GetInt(key, defaultValue);
    }

    public int GetSharedInt(string key, int defaultValue = 0)
    {
        return GetInt(SHARED_PREFIX + key, defaultValue);
    }

    public void SetInt(string key, int value, bool save = true)
    {
        PlayerPrefs.SetInt(key, value);
        SaveIf(save);
    }

    public void SetSharedInt(string key, int value, bool save = true)
    {
        SetInt(SHARED_PREFIX + key, value, save);
    }

    public long GetLong(string key, long defaultValue = 0)
    {
        long value;
        // PlayerPrefs has no long type, so a long is kept as text. A missing key, a value that
        // doesn't parse or one outside the long range gives defaultValue.
        return long.TryParse(PlayerPrefs.GetString(key, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
    }

    public long GetSharedLong(string key, long defaultValue = 0)
    {
        return GetLong(SHARED_PREFIX + key, defaultValue);
    }

    public void SetLong(string key, long value, bool save = true)
    {
        // Invariant culture makes the text the same on every device locale, so GetLong can read it
        // back.
        PlayerPrefs.SetString(key, value.ToString(CultureInfo.InvariantCulture));
        SaveIf(save);
    }

    public void SetSharedLong(string key, long value, bool save = true)
    {
        SetLong(SHARED_PREFIX + key, value, save);
    }

    public bool GetBool(string key, bool defaultValue = false)
    {
        // Any non-zero int reads as true. The default is passed in as 1 or 0, so a missing key
        // gives defaultValue.
        return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
    }

    public bool GetSharedBool(string key, bool defaultValue = false)
    {
        return GetBool(SHARED_PREFIX + key, defaultValue);
    }

    public void SetBool(string key, bool value, bool save = true)
    {
        SetInt(key, value ? 1 : 0, save);
    }

    public void SetSharedBool(string key, bool value, bool save = true)
    {
        SetBool(SHARED_PREFIX + key, value, save);
    }

    public float GetFloat(string key, float defaultValue = 0)
    {
        return PlayerPrefs.GetFloat(key, defaultValue);
    }

    public float GetSharedFloat(string key, float defaultValue = 0)
    {
        return GetFloat(SHARED_PREFIX + key, defaultValue);
    }

    public void SetFloat(string key, float value, bool save = true)
    {
        PlayerPrefs.SetFloat(key, value);
        SaveIf(save);
    }

    public void SetSharedFloat(string key, float value, bool save = true)
    {
        SetFloat(SHARED_PREFIX + key, value, save);
    }

    public string GetString(string key, string defaultValue = "")
    {
        return PlayerPrefs.GetString(key, defaultValue);
    }

    public string GetSharedString(string key, string defaultValue = "")
    {
        return GetString(SHARED_PREFIX + key, defaultValue);
    }

    public void SetString(string key, string value, bool save = true)
    {
        PlayerPrefs.SetString(key, value);
        SaveIf(save);
    }

    public void SetSharedString(string key, string value, bool save = true)
    {
        SetString(SHARED_PREFIX + key, value, save);
    }

    public T GetEnum<T>(string key, T defaultValue) where T : struct, IComparable, IConvertible, IFormattable
    {
        // Without this check a missing key would read as 0 rather than defaultValue.
        if (!HasKey(key))
        {
            return defaultValue;
        }

        int value = GetInt(key);
        // Enums are built from the stored int, e.g. 2 gives the member with value 2, even when
        // none is defined; other types are converted from the int.
        return typeof(T).IsEnum ? (T) Enum.ToObject(typeof(T), value) : (T) Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
    }

    public T GetSharedEnum<T>(string key, T defaultValue) where T : struct, IComparable, IConvertible, IFormattable
    {
        return GetEnum(SHARED_PREFIX + key, defaultValue);
    }

    public void SetEnum<T>(string key, T value, bool save = true) where T : struct, IComparable, IConvertible, IFormattable
    {
        // Values are stored as int, so enums with values outside the int range can't be stored.
        SetInt(key, value.ToInt32(CultureInfo.InvariantCulture), save);
    }

    public void SetSharedEnum<T>(string key, T value, bool save = true) where T : struct, IComparable, IConvertible, IFormattable
    {
        SetEnum(SHARED_PREFIX + key, value, save);
    }

    public bool HasKey(string key)
    {
        return PlayerPrefs.HasKey(key);
    }

    public bool HasSharedKey(string key)
    {
        return HasKey(SHARED_PREFIX + key);
    }

    public void DeleteKey(string key, bool save = true)
    {
        PlayerPrefs.DeleteKey(key);
        SaveIf(save);
    }

    public void DeleteSharedKey(string key, bool save = true)
    {
        DeleteKey(SHARED_PREFIX + key, save);
    }

    public void DeleteAll(bool save = true)
    {
        PlayerPrefs.DeleteAll();
        // The shared keys are deleted as well, since they live in the same PlayerPrefs.
        SaveIf(save);
    }

    public void Save()
    {
        PlayerPrefs.Save();
    }

    /// <summary>
    /// One player uses a device's prefs, so keys are not split by player.
    /// </summary>
    public void SetPlayerId(string playerId)
    {
    }

    /// <summary>
    /// With save false the change stays in memory until Save is called, which lets callers batch
    /// several changes into one write.
    /// </summary>
    private void SaveIf(bool save)
    {
        if (save)
        {
            Save();
        }
    }
}
