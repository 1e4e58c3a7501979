// Stand-in for the Unity engine (host program): Application (paths from environment variables, platform facts, Quit, OpenURL) and its enums.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5,
        WindowsEditor = 7, IPhonePlayer = 8, XBOX360 = 10, PS3 = 9, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17,
    }

    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = Hugarian
    }

    /// <summary>
    /// Settings (environment variables): UNITY_PERSISTENT_DATA_PATH (default &lt;cwd&gt;/PersistentData),
    /// UNITY_TEMPORARY_CACHE_PATH (default &lt;persistent&gt;/Cache), UNITY_DATA_PATH (default: the folder
    /// holding the Resources root). Read on first use and again after PlayerLoop.Reset().
    /// </summary>
    public static partial class Application
    {
        static string s_persistent, s_cache, s_data;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;

        internal static void RaiseLog(string message, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(message, stackTrace, type);
            logMessageReceivedThreaded?.Invoke(message, stackTrace, type);
        }

        internal static void RaiseQuitting() { quitting?.Invoke(); }

        internal static void ResetSettings()
        {
            s_persistent = s_cache = s_data = null;
            targetFrameRate = -1;
            runInBackground = false;
        }

        static string EnvPath(string name, string fallback)
        {
            var v = Environment.GetEnvironmentVariable(name);
            return Path.GetFullPath(string.IsNullOrEmpty(v) ? fallback : v);
        }

        public static string persistentDataPath
        {
            get
            {
                if (s_persistent == null)
                {
                    s_persistent = EnvPath("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Directory.GetCurrentDirectory(), "PersistentData"));
                    Directory.CreateDirectory(s_persistent);
                }
                return s_persistent;
            }
        }

        public static string temporaryCachePath
        {
            get
            {
                if (s_cache == null)
                {
                    s_cache = EnvPath("UNITY_TEMPORARY_CACHE_PATH", Path.Combine(persistentDataPath, "Cache"));
                    Directory.CreateDirectory(s_cache);
                }
                return s_cache;
            }
        }

        public static string dataPath
        {
            get
            {
                if (s_data == null)
                {
                    var res = Resources.RootPath;
                    s_data = EnvPath("UNITY_DATA_PATH", res != null ? Path.GetDirectoryName(res) : Directory.GetCurrentDirectory());
                }
                return s_data;
            }
        }

        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }

        /// <summary>
        /// Always Android here, whatever the host; Unity reports the platform the player actually
        /// runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isEditor { get { return false; } }
        public static bool isMobilePlatform { get { return true; } }
        public static bool isPlaying { get { return true; } }
        public static bool isWebPlayer { get { return false; } }
        public static string version { get { return "5.20.0.508"; } }
        public static string identifier { get { return "com.example.game"; } }
        public static string bundleIdentifier { get { return identifier; } }
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        /// <summary>
        /// Reachability and language are fixed here; Unity reads both from the device.
        /// </summary>
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        [Obsolete] public static string loadedLevelName { get { return "Main"; } }

        /// <summary>Asks the loop to stop; OnApplicationQuit is sent at the end of the current (or next) frame.</summary>
        public static void Quit()
        {
            Debug.Log("Application.Quit()");
            PlayerLoop.QuitRequested = true;
            if (!PlayerLoop.InFrame) PlayerLoop.SendApplicationQuit();
        }

        /// <summary>
        /// This and the three calls below only log here; Unity opens the URL, writes a screenshot
        /// file, or calls into the hosting page.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
        public static void CaptureScreenshot(string filename) { Debug.Log("Application.CaptureScreenshot: " + filename + " (not captured: no renderer)"); }
        public static void ExternalCall(string functionName, params object[] args) { Debug.Log("Application.ExternalCall: " + functionName); }
        public static void ExternalEval(string script) { Debug.Log("Application.ExternalEval: " + (script != null && script.Length > 80 ? script.Substring(0, 80) + "…" : script)); }
    }
}
