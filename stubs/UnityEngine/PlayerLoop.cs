// Stand-in for the Unity engine (host program): the frame loop (PlayerLoop, called by the player and the tests) and Time from a real clock.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace UnityEngine
{
    public static partial class Time
    {
        static readonly Stopwatch s_clock = Stopwatch.StartNew();
        static double s_skipped;          // seconds the clock was moved forward by Step(minDelta)
        internal static double s_startReal;
        internal static double s_time, s_unscaledTime, s_levelLoadTime;
        static float s_timeScale = 1f;

        // Real seconds since startup (plus any forward skips).
        internal static double RealNow { get { return s_clock.Elapsed.TotalSeconds + s_skipped - s_startReal; } }
        internal static void Skip(double seconds) { if (seconds > 0) s_skipped += seconds; }

        public static float time { get { return (float)s_time; } }
        public static double timeAsDouble { get { return s_time; } }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get { return (float)s_unscaledTime; } }
        public static double unscaledTimeAsDouble { get { return s_unscaledTime; } }
        public static float unscaledDeltaTime { get; internal set; }
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float realtimeSinceStartup { get { return (float)RealNow; } }
        public static double realtimeSinceStartupAsDouble { get { return RealNow; } }
        public static float timeSinceLevelLoad { get { return (float)(s_time - s_levelLoadTime); } }
        public static int frameCount { get; internal set; }
        public static int renderedFrameCount { get { return frameCount; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime { get { return fixedDeltaTime; } }
        public static float fixedTime { get { return (float)s_time; } }
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static int captureFramerate { get; set; }
        public static bool inFixedTimeStep { get { return false; } }

        public static float timeScale
        {
            get { return s_timeScale; }
            set { s_timeScale = Math.Max(0f, value); }
        }

        internal static void Reset()
        {
            s_startReal = 0;
            s_startReal = RealNow;
            s_time = s_unscaledTime = s_levelLoadTime = 0;
            deltaTime = unscaledDeltaTime = 0;
            frameCount = 0;
            s_timeScale = 1f;
            fixedDeltaTime = 0.02f;
            maximumDeltaTime = 1f / 3f;
        }
    }

    /// <summary>
    /// The engine's frame loop. One Step() is one frame: Start for new behaviours, Update, Invoke,
    /// coroutines, LateUpdate, OnGUI, end-of-frame coroutines, then the deferred Destroy calls.
    /// Step() never sleeps; Run() paces frames at Application.targetFrameRate (60 when unset).
    /// </summary>
    public static partial class PlayerLoop
    {
        static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, double>> s_pendingDestroy = new List<KeyValuePair<Object, double>>();
        static double s_lastFrameReal;
        static bool s_quitSent;

        /// <summary>True once Application.Quit() was called.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>True while a Step() is running.</summary>
        public static bool InFrame { get; private set; }

        internal static void Register(MonoBehaviour mb) { s_behaviours.Add(mb); }
        internal static void Unregister(MonoBehaviour mb) { s_behaviours.Remove(mb); }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            double due = delay <= 0f ? double.NegativeInfinity : Time.s_time + delay;
            s_pendingDestroy.Add(new KeyValuePair<Object, double>(obj, due));
        }

        /// <summary>Runs one frame with the real clock (no sleeping).</summary>
        public static void Step() { Step(0f); }

        /// <summary>
        /// Runs one frame. If less than minDeltaSeconds of real time passed since the last frame,
        /// the clock is moved forward so that the frame lasts minDeltaSeconds (no sleeping) —
        /// lets tests run simulated seconds quickly.
        /// </summary>
        public static void Step(float minDeltaSeconds)
        {
            if (InFrame) throw new InvalidOperationException("PlayerLoop.Step called from inside a frame");
            InFrame = true;
            try
            {
                double now = Time.RealNow;
                double dt = now - s_lastFrameReal;
                if (dt < minDeltaSeconds) { Time.Skip(minDeltaSeconds - dt); dt = minDeltaSeconds; now = Time.RealNow; }
                s_lastFrameReal = now;
                Time.unscaledDeltaTime = (float)dt;
                Time.deltaTime = (float)Math.Min(dt, Time.maximumDeltaTime) * Time.timeScale;
                Time.s_unscaledTime += dt;
                Time.s_time += Time.deltaTime;
                Time.frameCount++;

                var list = s_behaviours.ToArray();
                foreach (var b in list)
                    if (!b.m_started && Live(b))
                    {
                        b.m_started = true;
                        Messages.Send(b, "Start");
                    }
                Broadcast(list, "FixedUpdate");
                Broadcast(list, "Update");
                Invoker.Run();
                Coroutines.Run(false);
                Broadcast(list, "LateUpdate");
                Broadcast(list, "OnGUI");
                Coroutines.Run(true);
                ProcessDestroys();
                if (QuitRequested && !s_quitSent) SendApplicationQuit();
            }
            finally { InFrame = false; }
        }

        static bool Live(MonoBehaviour b)
        {
            return !b.m_destroyed && b.m_awoken && b.m_enabled && b.m_gameObject.activeInHierarchy;
        }

        static void Broadcast(MonoBehaviour[] list, string message)
        {
            foreach (var b in list)
                if (b.m_started && Live(b) && Messages.Has(b, message)) Messages.Send(b, message);
        }

        static void ProcessDestroys()
        {
            if (s_pendingDestroy.Count == 0) return;
            var due = s_pendingDestroy.Where(p => p.Value <= Time.s_time).ToList();
            foreach (var p in due) s_pendingDestroy.Remove(p);
            foreach (var p in due)
                if (!p.Key.m_destroyed) p.Key.DestroyNow();
        }

        /// <summary>
        /// Runs frames for `seconds` of game clock, or until Application.Quit() was called.
        /// realTime: sleep to pace frames at the target frame rate; otherwise each frame moves the
        /// clock forward by one frame time without sleeping. Returns false when it stopped for Quit.
        /// </summary>
        public static bool Run(double seconds, bool realTime = true)
        {
            double end = Time.RealNow + seconds;
            while (Time.RealNow < end)
            {
                if (QuitRequested) return false;
                RunFrame(realTime);
            }
            return !QuitRequested;
        }

        /// <summary>Runs frames until Application.Quit() was called (paced at the target frame rate).</summary>
        public static void RunUntilQuit()
        {
            while (!QuitRequested) RunFrame(true);
        }

        /// <summary>
        /// Runs frames until condition() is true (checked before each frame), or timeoutSeconds of
        /// game clock passed. realTime=false moves the clock forward one frame time per frame
        /// without sleeping (real time while a WWW request is pending). Returns whether the condition became true.
        /// </summary>
        public static bool RunUntil(Func<bool> condition, double timeoutSeconds = 30, bool realTime = false)
        {
            double end = Time.RealNow + timeoutSeconds;
            while (true)
            {
                if (condition()) return true;
                if (Time.RealNow >= end || QuitRequested) return condition();
                RunFrame(realTime);
            }
        }

        /// <summary>Seconds per frame at Application.targetFrameRate (60 fps when unset).</summary>
        public static float FrameTime
        {
            get { int fps = Application.targetFrameRate; return 1f / (fps > 0 ? fps : 60); }
        }

        // Fast mode (realTime false) moves the clock one frame time per frame without sleeping, but
        // runs in real time while a WWW request is in flight, so network waits and timeouts stay real.
        static void RunFrame(bool realTime)
        {
            if (!realTime && WWW.PendingCount == 0) { Step(FrameTime); return; }
            double start = Time.RealNow;
            Step();
            double left = FrameTime - (Time.RealNow - start);
            if (left > 0) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(left));
        }

        /// <summary>Sends OnApplicationPause(paused) to every live behaviour.</summary>
        public static void SendApplicationPause(bool paused) { SendToAll("OnApplicationPause", paused); }

        /// <summary>Sends OnApplicationFocus(focused) to every live behaviour.</summary>
        public static void SendApplicationFocus(bool focused) { SendToAll("OnApplicationFocus", focused); }

        /// <summary>Sends OnApplicationQuit to every live behaviour and raises Application.quitting (once).</summary>
        public static void SendApplicationQuit()
        {
            if (s_quitSent) return;
            s_quitSent = true;
            QuitRequested = true;
            foreach (var b in s_behaviours.ToArray())
                if (Live(b) && Messages.Has(b, "OnApplicationQuit")) Messages.Send(b, "OnApplicationQuit");
            Application.RaiseQuitting();
            PlayerPrefs.Save();
        }

        static void SendToAll(string message, bool arg)
        {
            foreach (var b in s_behaviours.ToArray())
                if (Live(b)) Messages.Send(b, message, arg);
        }

        /// <summary>
        /// For tests: destroys every object at once (OnDisable/OnDestroy run), clears the scene,
        /// coroutines, invokes and pending destroys, resets Time and the quit flags, and drops the
        /// cached settings (persistentDataPath, PlayerPrefs, Resources cache) so that environment
        /// variables are read again.
        /// </summary>
        public static void Reset()
        {
            foreach (var root in GameObject.SceneRoots.ToArray())
                if (!root.m_destroyed) root.DestroyNow();
            foreach (var b in s_behaviours.ToArray())
                if (!b.m_destroyed && b.m_gameObject != null && !b.m_gameObject.m_destroyed) b.m_gameObject.transform.root.gameObject.DestroyNow();
            GameObject.SceneRoots.Clear();
            s_behaviours.Clear();
            s_pendingDestroy.Clear();
            Coroutines.StopAll();
            Invoker.Clear();
            WWW.CancelAll();
            Time.Reset();
            s_lastFrameReal = 0;
            QuitRequested = false;
            s_quitSent = false;
            Application.ResetSettings();
            PlayerPrefs.Reset();
            Resources.ClearCache();
            Input.Reset();
            Screen.Reset();
        }

        /// <summary>Number of live behaviours and coroutines (diagnostics).</summary>
        public static int BehaviourCount { get { return s_behaviours.Count; } }
        public static int CoroutineCount { get { return Coroutines.Count; } }
    }
}
