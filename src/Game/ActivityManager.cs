/*
 * Keeps the app at full speed while there is input or animation, and throttles it once things go
 * quiet. Touches, mouse events, screen-size changes and SpeedupSignal restart a stopwatch-timed
 * active window and set the frame rate to MAX_FPS. ManualSpeedSignal holds the app active until
 * every request is released. Each LateUpdate, TryDelay checks IsInIdle: if the CanvasRenderer
 * render toggles were found, it switches rendering off and briefly back on at intervals, otherwise
 * it drops the frame rate to NORMAL_FPS. The same idle test decides when saving is allowed,
 * through CanSave.
 */
using UnityEngine;
using System.Reflection;
using System.Diagnostics;
using Systems;
using strange.extensions.signal.impl;

namespace Game
{
    public class ActivityManager : MonoBehaviour, ISaveManagerDelegate, cyteria.bellevo.framework.ILifeCycleListener, ILoggable
    {
        const int NORMAL_FPS = 30;
        const int MAX_FPS = 60;
        /// <summary>
        /// Length of the active window after each SpeedUp; idle starts only once the stopwatch
        /// passes it.
        /// </summary>
        const long ACTIVE_TIME_IN_MILLISECONDS = 3000;
        /// <summary>
        /// With render toggles, rendering is re-enabled each time accumulated idle time exceeds
        /// this, then turned off again on the next idle LateUpdate.
        /// </summary>
        const float IDLE_TIME_IN_SECONDS = 0.12f;

        public static Signal<bool> ManualSpeedSignal = new Signal<bool>();
        public static Signal SpeedupSignal = new Signal();

        long _activeTimeInMilliseconds;
        float _idleTimeInSeconds;
        bool _forceSpeedUp;

        cyteria.bellevo.framework.ILifeCycle _lifeCycle;

        bool _renderDisabled;
        MethodInfo _startRender;
        MethodInfo _stopRender;
        bool _renderMethodsFound;

        Stopwatch _stopWatch;

        /// <summary>
        /// Nesting depth of ManualSpeedSignal(true) requests still waiting for a matching false.
        /// </summary>
        int _speedUpCounter = 0;
        /// <summary>
        /// Saves are allowed only in the same idle state that throttles rendering.
        /// </summary>
        public bool CanSave { get { return IsInIdle; } }
        void OnEnable()
        {
            SpeedupSignal.AddListener(OnSpeedUp);
            ManualSpeedSignal.AddListener(OnManualSpeed);

            if (_lifeCycle == null)
            {
                // Fetched once and cached, so later enable cycles reuse the same lifecycle
                // instance.
                _lifeCycle = cyteria.bellevo.framework.GlobalContext.Get().GetInstance<cyteria.bellevo.framework.ILifeCycle>();
            }

            _lifeCycle.AddListener(this);
            SaveManager.Instance.AddDelegate(this);

            // The render toggles are looked up by name through reflection. If either is absent,
            // idle lowers the frame rate instead, as it does when the type itself is absent.
            var t = new UnityEngine.Debug().GetType().Assembly.GetType("UnityEngine.CanvasRenderer");
            _stopRender = t?.GetMethod("DisableRender");
            _startRender = t?.GetMethod("EnableRender");

            _renderDisabled = false;

            if (_stopRender != null && _startRender != null)
            {
                _renderMethodsFound = true;
            }

            // The active window is 0 here until the first SpeedUp, so idle can begin right after
            // enable.
            StopWatch.Reset();
            StopWatch.Start();
        }

        void OnDisable()
        {
            SpeedupSignal.RemoveListener(OnSpeedUp);
            ManualSpeedSignal.RemoveListener(OnManualSpeed);

            _lifeCycle.RemoveListener(this);
            SaveManager.Instance.RemoveDelegate(this);

            // Restores full speed and rendering so a disabled manager never leaves the app
            // throttled or blank.
            TargetFPS = MAX_FPS;
            if (_renderDisabled)
            {
                _startRender.Invoke(null, null);
            }

            _forceSpeedUp = false;
            _activeTimeInMilliseconds = 0;

            StopWatch.Stop();
        }

        Stopwatch StopWatch
        {
            get
            {
                // Created lazily because the property can be read before OnEnable has run.
                if (_stopWatch == null)
                {
                    _stopWatch = new Stopwatch();
                    _stopWatch.Start();
                }

                return _stopWatch;
            }
        }

        public int TargetFPS
        {
            get { return Application.targetFrameRate; }

            set
            {
                // Writes the engine setting only when the value actually changes.
                if (Application.targetFrameRate != value)
                {
                    Application.targetFrameRate = value;
                }
            }
        }

        public bool IsInIdle
        {
            get
            {
                // Idle needs all three: no active touches, no manual hold, and the active window
                // has run out.
                if (Input.touchCount == 0
                    && !_forceSpeedUp
                    && StopWatch.ElapsedMilliseconds > _activeTimeInMilliseconds)
                {
                    return true;
                }

                return false;
            }
        }

        void OnSpeedUp()
        {
            SpeedUp(false);
        }

        /// <summary>
        /// Nested requests are counted. After true, true, false the counter is 1 and the hold
        /// stays; the next false brings it to 0 and calls SlowDown. A false at 0 leaves the counter
        /// at 0 and calls SlowDown again.
        /// </summary>
        void OnManualSpeed(bool manual)
        {
            if (manual)
            {
                if (_speedUpCounter == 0)
                {
                    SpeedUp(true);
                }

                _speedUpCounter++;
            }
            else
            {
                if (_speedUpCounter > 0)
                {
                    _speedUpCounter--;
                }

                if (_speedUpCounter == 0)
                {
                    SlowDown();
                }
            }
        }

        /// <summary>
        /// Passing manualSlowDown=true sets the hold flag, which only SlowDown clears. Every call
        /// restarts the stopwatch and sets the window and frame rate.
        /// </summary>
        void SpeedUp(bool manualSlowDown = false, long speedUpTimeInMilliseconds = ACTIVE_TIME_IN_MILLISECONDS, int fps = MAX_FPS)
        {
            if (manualSlowDown)
            {
                _forceSpeedUp = true;
            }

            _activeTimeInMilliseconds = speedUpTimeInMilliseconds;
            TargetFPS = fps;

            StopWatch.Reset();
            StopWatch.Start();
        }

        void SlowDown()
        {
            _forceSpeedUp = false;
        }

        #region LifeCycleListener
        public void LC_OnPause(bool pause)
        {
        }

        public void LC_OnFocusChanged(bool focus)
        {
        }

        public void LC_OnUpdate(float dt)
        {
            // Idle time is only tracked when the render toggles exist, since only TryDelay's
            // render branch reads it.
            if (_renderMethodsFound)
            {
                _idleTimeInSeconds += dt;
            }
        }

        public void LC_OnUpdateGUI()
        {
        }

        public void LC_OnApplicationQuit()
        {
        }

        public void LC_OnScreenSizeChanged(int screenWidth, int screenHeight)
        {
            SpeedUp(false);
        }

        public void LC_OnTouch(TouchPhase touchPhase, Vector2 position, int touchID)
        {
            SpeedUp();
        }
        #endregion

        public void LateUpdate()
        {
            TryDelay();
        }

        /// <summary>
        /// Mouse events do not pass through LC_OnTouch, so they are turned into activity here.
        /// </summary>
        public void OnGUI()
        {
            if (Event.current.isMouse)
            {
                SpeedUp();
            }
        }

        public void TryDelay()
        {
            // Trace with toggles: the first idle frame disables rendering. After about 0.12 s of
            // accumulated dt it is re-enabled and the counter is reset, and the next idle frame
            // disables it again.
            if (IsInIdle)
            {
                if (_renderMethodsFound)
                {
                    if (_idleTimeInSeconds > IDLE_TIME_IN_SECONDS)
                    {
                        _startRender.Invoke(null, null);
                        _idleTimeInSeconds = 0.0f;
                        _renderDisabled = false;
                    }
                    else if (!_renderDisabled)
                    {
                        _stopRender.Invoke(null, null);
                        _renderDisabled = true;
                    }
                }
                else
                {
                    TargetFPS = NORMAL_FPS;
                }
            }
            else if (_renderMethodsFound && _renderDisabled)
            {
                _startRender.Invoke(null, null);
                _renderDisabled = false;
            }
        }
    }
}
