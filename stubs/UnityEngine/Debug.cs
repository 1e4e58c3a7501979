// Stand-in for the Unity engine (host program): Debug logging to stdout with a level prefix ("[Log] ", "[Warning] ", "[Error] ", "[Exception] ").
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public partial class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception inner) : base(message, inner) { }
    }

    public partial class Debug
    {
        static readonly object s_lock = new object();

        /// <summary>Set false to silence [Log] lines (warnings and errors still print). Env UNITY_LOG_QUIET=1 sets it false.</summary>
        public static bool LogEnabled = Environment.GetEnvironmentVariable("UNITY_LOG_QUIET") != "1";

        /// <summary>
        /// Always false in this stub. In Unity it is true in the editor and in development builds.
        /// </summary>
        public static bool isDebugBuild { get { return false; } }

        internal static void Write(LogType type, string message, string stackTrace = "")
        {
            if (type == LogType.Log && !LogEnabled) return;
            string prefix;
            switch (type)
            {
                case LogType.Warning: prefix = "[Warning] "; break;
                case LogType.Error: prefix = "[Error] "; break;
                case LogType.Assert: prefix = "[Assert] "; break;
                case LogType.Exception: prefix = "[Exception] "; break;
                default: prefix = "[Log] "; break;
            }
            lock (s_lock) Console.Out.WriteLine(prefix + message);
            Application.RaiseLog(message, stackTrace, type);
        }

        static string Str(object o) { return o == null ? "Null" : o.ToString(); }

        public static void Log(object message) { Write(LogType.Log, Str(message)); }
        public static void Log(object message, Object context) { Write(LogType.Log, Str(message)); }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
        public static void LogFormat(Object context, string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
        public static void LogWarning(object message) { Write(LogType.Warning, Str(message)); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, Str(message)); }
        public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
        public static void LogWarningFormat(Object context, string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
        public static void LogError(object message) { Write(LogType.Error, Str(message)); }
        public static void LogError(object message, Object context) { Write(LogType.Error, Str(message)); }
        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
        public static void LogErrorFormat(Object context, string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
        public static void LogException(Exception exception) { LogException(exception, null); }

        public static void LogException(Exception exception, Object context)
        {
            Write(LogType.Exception, exception == null ? "Null" : exception.ToString(), exception?.StackTrace ?? "");
        }

        public static void LogAssertion(object message) { Write(LogType.Assert, Str(message)); }

        [Conditional("UNITY_ASSERTIONS")] public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        [Conditional("UNITY_ASSERTIONS")] public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, Str(message)); }
        [Conditional("UNITY_ASSERTIONS")] public static void Assert(bool condition, string message) { if (!condition) Write(LogType.Assert, message); }

        /// <summary>
        /// Both are empty in this stub. In Unity, DrawLine draws in the Scene view and Break pauses
        /// the editor.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void Break() { }
    }
}
