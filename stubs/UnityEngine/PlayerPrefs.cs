// Stand-in for the Unity engine (host program): PlayerPrefs kept in <persistentDataPath>/PlayerPrefs.json (written on every change).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public partial class PlayerPrefsException : Exception
    {
        public PlayerPrefsException(string error) : base(error) { }
    }

    public partial class PlayerPrefs
    {
        partial class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        static readonly object s_lock = new object();
        static Store s_store;
        static string s_file;
        static readonly JsonSerializerOptions s_json = new JsonSerializerOptions
        {
            WriteIndented = true,
            NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals,
        };

        /// <summary>The file the preferences live in.</summary>
        public static string FilePath { get { lock (s_lock) { Load(); return s_file; } } }

        internal static void Reset() { lock (s_lock) { s_store = null; s_file = null; } }

        static void Load()
        {
            if (s_store != null) return;
            s_file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
            s_store = new Store();
            if (!File.Exists(s_file)) return;
            try { s_store = JsonSerializer.Deserialize<Store>(File.ReadAllText(s_file), s_json) ?? new Store(); }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs: can't read " + s_file + ": " + e.Message); }
        }

        static void Write()
        {
            var tmp = s_file + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(s_store, s_json));
            File.Move(tmp, s_file, true);
        }

        static void Remove(string key)
        {
            s_store.ints.Remove(key);
            s_store.floats.Remove(key);
            s_store.strings.Remove(key);
        }

        public static void SetInt(string key, int value) { lock (s_lock) { Load(); Remove(key); s_store.ints[key] = value; Write(); } }
        public static void SetFloat(string key, float value) { lock (s_lock) { Load(); Remove(key); s_store.floats[key] = value; Write(); } }
        public static void SetString(string key, string value) { lock (s_lock) { Load(); Remove(key); s_store.strings[key] = value ?? ""; Write(); } }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue)
        {
            lock (s_lock) { Load(); return s_store.ints.TryGetValue(key, out var v) ? v : defaultValue; }
        }

        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue)
        {
            lock (s_lock) { Load(); return s_store.floats.TryGetValue(key, out var v) ? v : defaultValue; }
        }

        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue)
        {
            lock (s_lock) { Load(); return s_store.strings.TryGetValue(key, out var v) ? v : defaultValue; }
        }

        public static bool HasKey(string key)
        {
            lock (s_lock) { Load(); return s_store.ints.ContainsKey(key) || s_store.floats.ContainsKey(key) || s_store.strings.ContainsKey(key); }
        }

        public static void DeleteKey(string key) { lock (s_lock) { Load(); Remove(key); Write(); } }

        public static void DeleteAll() { lock (s_lock) { Load(); s_store = new Store(); Write(); } }

        public static void Save() { lock (s_lock) { Load(); Write(); } }
    }
}
