/*
 * Relays Unity's frame and application messages to registered listeners, and also steers the
 * screen orientation by hand. Listeners sit in entries with an enabled flag. Removing one disables
 * it at once and queues it, and the queue is purged only in Update after the LC_OnUpdate pass.
 * Each Update runs the orientation logic, sends LC_OnUpdate, purges, reports a screen size change,
 * and then forwards touches or, without touch support, the mouse button as touch phases. Every
 * dispatch walks the list from the last entry to the first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using cyteria.bellevo;

namespace cyteria.bellevo.framework
{
    public class LifeCycle : MonoBehaviour, ILifeCycle, ILoggable
    {
        /// <summary>
        /// A disabled entry stays in the list, but every dispatch loop skips it.
        /// </summary>
        private class InternalListener
        {
            public ILifeCycleListener lifeCycleListener;

            public bool enabled = true;

            public InternalListener(ILifeCycleListener listener_)
            {
                lifeCycleListener = listener_;
            }
        }
        /// <summary>
        /// Both start at 0, so the first Update on a nonzero screen sends LC_OnScreenSizeChanged.
        /// </summary>
        private int _lastScreenWidth;
        private int _lastScreenHeight;

        /// <summary>
        /// Input manager button that is polled to turn mouse clicks into touch phases.
        /// </summary>
        private readonly string MOUSE_BUTTON_NAME = "Fire1";

        private List<InternalListener> _listeners = new List<InternalListener>();
        /// <summary>
        /// Listeners passed to RemoveListener since the last purge; AddListener takes a listener
        /// back out of this list.
        /// </summary>
        private List<ILifeCycleListener> _listenersMarkedForRemove = new List<ILifeCycleListener>();
        /// <summary>
        /// Mouse position from the previous Update, used to tell whether a held button moved.
        /// </summary>
        private Vector2 _mousePosition = new Vector2();

        /// <summary>
        /// Guards the removal queue and the entries it touches; the plain append in AddListener and
        /// all dispatch loops run outside it.
        /// </summary>
        private object _lock = new object();

        //идет задержка в 5 кадров, что-бы отловить смарфф ориентацию
        private int detectDelayFrame = 0;
        private const int detectDelay = 5;
        //idet задежка в 3 кадра после изминения + и - в ориентации для того чтобы таблетки отработали рассчет экрана
        //не обращая внимание на землю
        private int rotateFrame = -2;
        /// <summary>
        /// While rotateFrame is negative, it re-applies the current orientation and counts up;
        /// while positive, it counts down; in both cases the orientation check is skipped. It
        /// starts at -2 and is set to 3 after each rotation.
        /// </summary>
        private const int rotateDelay = 3;
        //идет задержка в 10 кадров для того чтобы включить видимость
        private int curtainFrame = 0;
        /// <summary>
        /// curtainFrame is reset to 10 on every 90-degree rotation and counts down only on frames
        /// where the orientation check runs with no candidate pending. Reaching 0 calls EnableView,
        /// and while it is above 0 a further turn rotates without blanking first.
        /// </summary>
        private const int curtainFrameStart = 10;
        /// <summary>
        /// Frames left between blanking the view and applying a 90-degree turn; 0 means no blanked
        /// turn is under way.
        /// </summary>
        private int rotateStartFrame = 0;
        private const int rotateStartAfterCurtain = 2;
        /// <summary>
        /// Last candidate read from the device; it is kept when the device returns to the current
        /// screen orientation.
        /// </summary>
        private ScreenOrientation defOrientation;

        /// <summary>
        /// Hands screen dimming back to the device's own sleep setting.
        /// </summary>
        public void OnStart()
        {
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
        }

        /// <summary>
        /// Through Unity's Android bridge, asks the current activity to move its task to the back,
        /// which sends the app to the background without quitting; the returned bool is ignored.
        /// </summary>
        public void SuspendApplication()
        {
            if (LogExtensions.IsLogEnabled(this))
            {
                LogExtensions.Log(this, "SuspendApplication", 0, null);
            }

            using (AndroidJavaClass ajc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaObject ajo = ajc.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    ajo.Call<bool>("moveTaskToBack", new object[]
                    {
                        true
                    });
                }
            }
        }

        /// <summary>
        /// The new entry goes at the end, so it is called before earlier listeners and is not
        /// reached by a dispatch already running. A listener that is present and not queued gets a
        /// second entry, and its callbacks then fire twice.
        /// </summary>
        public void AddListener(ILifeCycleListener listener)
        {
            lock(_lock)
            {
                // Removed earlier in this frame: its entry is enabled again and kept, else the
                // removal at the end of the frame would drop the listener just added back.
                if (_listenersMarkedForRemove.Remove(listener))
                {
                    InternalListener marked = FindListener(listener);

                    if (marked != null)
                    {
                        marked.enabled = true;
                        return;
                    }
                }
            }

            // Also reached for a queued listener that has no entry, which is then added fresh.
            _listeners.Add(new InternalListener(listener));
        }

        /// <summary>
        /// Disables the listener at once, even in the middle of a dispatch, and leaves its entry in
        /// place until the purge, so a callback can remove itself or others. An unknown listener is
        /// only queued.
        /// </summary>
        public void RemoveListener(ILifeCycleListener listener)
        {
            lock(_lock)
            {
                _listenersMarkedForRemove.Add(listener);
                EnableListener(listener, false);
            }
        }

        /// <summary>
        /// Drops one entry per queued listener, namely the one FindListener returns, and then
        /// clears the queue.
        /// </summary>
        private void RemoveListenersWhichAreMarkedForRemove()
        {
            lock (_lock)
            {
                foreach (ILifeCycleListener listener in _listenersMarkedForRemove)
                {
                    InternalListener internalListener = FindListener(listener);

                    if (internalListener != null)
                    {
                        _listeners.Remove(internalListener);
                    }
                }

                _listenersMarkedForRemove.Clear();
            }
        }

        /// <summary>
        /// With a culling mask of 0, the main camera draws no layers and only clears to a solid
        /// colour. The mask doubles as the state flag, so a repeated call does nothing and
        /// EnableView acts only while the mask is 0.
        /// </summary>
        private void DisableView()
        {
            if (Camera.main != null && Camera.main.cullingMask != 0)
            {
                if(Game.DefineConstants.IsFree && Singleton<Ads.AdSignals>.Instance != null)
                {
                    Singleton<Ads.AdSignals>.Instance.TemporaryDisableAds.Post(true);
                }
                if (Game.DefineConstants.IsCalvirel)
                {
                    // Byte channel values are divided by 255 to fit Unity's 0 to 1 colour range.
                    Camera.main.backgroundColor = new Color(5f / 255f, 48f / 255f, 22f / 255f);
                }                
                else if (Game.DefineConstants.IsRalrelia)
                {
                    Camera.main.backgroundColor = new Color(73f / 255f, 0f / 255f, 7f / 255f);
                }
                Camera.main.cullingMask = 0;
                Camera.main.clearFlags = CameraClearFlags.SolidColor;
            }
        }
        private void EnableView()
        {
            if (Camera.main != null && Camera.main.cullingMask == 0)
            {
                // 65535 turns on layers 0 to 15.
                Camera.main.cullingMask = 65535;
                if (Game.DefineConstants.IsFree)
                {
                    Singleton<Ads.AdSignals>.Instance.TemporaryDisableAds.Post(false);
                }
            }
        }

        public void Update()
        {
            if (rotateFrame < 0)
            {
                // Writing back the value just read fixes the screen to the orientation it has now.
                Screen.orientation = Screen.orientation;
                rotateFrame++;
            }
            else if(rotateFrame > 0)
            {
                rotateFrame--;
            }
            else if(DisplayManager.EnableRotation && rotateFrame == 0)
            {
                // The candidate starts as the current orientation, so face up, face down, unknown,
                // and landscape refused on a portrait-only device all count as no change.
                ScreenOrientation newScreenOrientation = Screen.orientation;

                if (Input.deviceOrientation == DeviceOrientation.Portrait)
                {
                    newScreenOrientation = ScreenOrientation.Portrait;
                }
                else if (Input.deviceOrientation == DeviceOrientation.PortraitUpsideDown)
                {
                    newScreenOrientation = ScreenOrientation.PortraitUpsideDown;
                }
                else if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft)
                {
                    if (Singleton<DisplayManager>.Instance.IsItPortraitOnlyDevice == false || Singleton<DisplayManager>.Instance.LandscapeOnPortraitOnlyEnabled)
                        newScreenOrientation = ScreenOrientation.LandscapeLeft;
                }
                else if (Input.deviceOrientation == DeviceOrientation.LandscapeRight)
                {
                    if (Singleton<DisplayManager>.Instance.IsItPortraitOnlyDevice == false || Singleton<DisplayManager>.Instance.LandscapeOnPortraitOnlyEnabled)
                        newScreenOrientation = ScreenOrientation.LandscapeRight;
                }


                // Example: with the screen in Portrait, the device reads LandscapeLeft. Frame 1
                // stores it and sets the delay to 5, frames 2 to 6 count it down to 0, and the
                // rotation path runs on frame 6.
                if (newScreenOrientation != Screen.orientation)
                {
                    if (newScreenOrientation != defOrientation)
                    {
                        defOrientation = newScreenOrientation;
                        detectDelayFrame = detectDelay;
                        rotateStartFrame = 0;
                    }
                    else
                    {
                        if (detectDelayFrame > 0)
                        {
                            detectDelayFrame--;
                        }
                        if (detectDelayFrame == 0)
                        {
                            // Sent on every frame the rotation path runs, including the frames
                            // spent waiting after blanking.
                            Game.ActivityManager.SpeedupSignal.Send();
                            // A 180-degree turn leaves width and height unchanged and is applied
                            // at once, without blanking the view or calling
                            // UpdateScreenResolution.
                            if ((defOrientation == ScreenOrientation.LandscapeLeft && Screen.orientation == ScreenOrientation.LandscapeRight) ||
                                    (defOrientation == ScreenOrientation.LandscapeRight && Screen.orientation == ScreenOrientation.LandscapeLeft) ||
                                    (defOrientation == ScreenOrientation.Portrait && Screen.orientation == ScreenOrientation.PortraitUpsideDown) ||
                                    (defOrientation == ScreenOrientation.PortraitUpsideDown && Screen.orientation == ScreenOrientation.Portrait))
                            {
                                Screen.orientation = defOrientation;
                                rotateFrame = rotateDelay;
                            }
                            else
                            {
                                // For a 90-degree turn the view is blanked first: in the example
                                // it is blanked on frame 6, rotateStartFrame goes from 2 to 1 on
                                // frame 7, and the rotation happens on frame 8.
                                if (rotateStartFrame == 0) 
                                {
                                    if (curtainFrame == 0)
                                    {
                                        DisableView();
                                        rotateStartFrame = rotateStartAfterCurtain;
                                    }
                                    else
                                    {
                                        Screen.orientation = defOrientation;
                                        Singleton<DisplayManager>.Instance.UpdateScreenResolution();
                                        rotateFrame = rotateDelay;
                                    }
                                    // Set on both paths; the decrement below runs in this same
                                    // frame and leaves the value at 9.
                                    curtainFrame = curtainFrameStart;
                                }
                                else
                                {
                                    rotateStartFrame--;
                                    if (rotateStartFrame == 0)
                                    {
                                        Screen.orientation = defOrientation;
                                        Singleton<DisplayManager>.Instance.UpdateScreenResolution();
                                        rotateFrame = rotateDelay;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The device agrees with the screen, so any pending detection is cancelled,
                    // which also lets the curtain count down.
                    detectDelayFrame = 0;
                }

                if (curtainFrame > 0 && detectDelayFrame == 0)
                {
                    curtainFrame--;
                    if (curtainFrame == 0) 
                    {
                        EnableView();
                    }
                }
            }

            // Entries added during a loop lie past its starting index and wait for the next frame,
            // and removals only disable entries, so indices stay valid.
            float deltaTime = Time.deltaTime;
            int idx = _listeners.Count;

            while (--idx >= 0)
            {
                if (_listeners[idx].enabled)
                {
                    _listeners[idx].lifeCycleListener.LC_OnUpdate(deltaTime);
                }
            }

            // Removals made in the screen size or touch callbacks below wait until the next
            // Update's purge.
            RemoveListenersWhichAreMarkedForRemove();

            if (Screen.width != _lastScreenWidth || Screen.height != _lastScreenHeight)
            {
                _lastScreenWidth = Screen.width;
                _lastScreenHeight = Screen.height;

                if (LogExtensions.IsLogEnabled(this))
                {
                    LogExtensions.Log(this, "ScreenSize: " + _lastScreenWidth + "x" + _lastScreenHeight, 0, null);
                }

                idx = _listeners.Count;

                while (--idx >= 0)
                {
                    if (_listeners[idx].enabled)
                    {
                        _listeners[idx].lifeCycleListener.LC_OnScreenSizeChanged(_lastScreenWidth, _lastScreenHeight);
                    }
                }
            }

            // On touch devices every touch goes to every enabled listener, and the mouse emulation
            // below is skipped.
            if (Input.touchSupported)
            {
                for (int i = 0; i < Input.touchCount; i++)
                {
                    Touch touch = Input.GetTouch(i);
                    idx = _listeners.Count;

                    while (--idx >= 0)
                    {
                        if (_listeners[idx].enabled)
                        {
                            _listeners[idx].lifeCycleListener.LC_OnTouch(touch.phase, touch.position, touch.fingerId);
                        }
                    }
                }

                return;
            }

            // Compared with last frame's position before that position is overwritten.
            bool mouseNotMoved = Math.Abs(_mousePosition.x - Input.mousePosition.x) <= float.Epsilon && Math.Abs(_mousePosition.y - Input.mousePosition.y) <= float.Epsilon;
            _mousePosition.x = Input.mousePosition.x;
            _mousePosition.y = Input.mousePosition.y;

            // The press frame sends only Began, with touch id 0 and the mouse position's z
            // dropped.
            if (Input.GetButtonDown(MOUSE_BUTTON_NAME))
            {

                idx = _listeners.Count;

                while (--idx >= 0)
                {
                    if (_listeners[idx].enabled)
                    {
                        _listeners[idx].lifeCycleListener.LC_OnTouch(TouchPhase.Began, _mousePosition, 0);
                    }
                }

                return;
            }

            // A held button reports Moved only on frames where the mouse actually moved.
            if (Input.GetButton(MOUSE_BUTTON_NAME))
            {
                if (!mouseNotMoved)
                {
                    idx = _listeners.Count;

                    while (--idx >= 0)
                    {
                        if (_listeners[idx].enabled)
                        {
                            _listeners[idx].lifeCycleListener.LC_OnTouch(TouchPhase.Moved, _mousePosition, 0);
                        }
                    }
                }

                return;
            }

            if (Input.GetButtonUp(MOUSE_BUTTON_NAME))
            {
                idx = _listeners.Count;

                while (--idx >= 0)
                {
                    if (_listeners[idx].enabled)
                    {
                        _listeners[idx].lifeCycleListener.LC_OnTouch(TouchPhase.Ended, _mousePosition, 0);
                    }
                }
            }
            
        }

        /// <summary>
        /// The Unity messages from here on forward to the enabled listeners in reverse order and,
        /// unlike Update, purge nothing.
        /// </summary>
        public void OnApplicationFocus(bool focusStatus)
        {
            if (LogExtensions.IsLogEnabled(this))
            {
                LogExtensions.Log(this, "AppFocus: " + focusStatus, 0, null);
            }

            int idx = _listeners.Count;

            while (--idx >= 0)
            {
                if (_listeners[idx].enabled)
                {
                    _listeners[idx].lifeCycleListener.LC_OnFocusChanged(focusStatus);
                }
            }
        }

        public void OnApplicationPause(bool pause)
        {
            if (LogExtensions.IsLogEnabled(this))
            {
                LogExtensions.Log(this, "AppPause: " + pause, 0, null);
            }

            int idx = _listeners.Count;

            while (--idx >= 0)
            {
                if (_listeners[idx].enabled)
                {
                    _listeners[idx].lifeCycleListener.LC_OnPause(pause);
                }
            }
        }

        /// <summary>
        /// OnGUI can run several times a frame, once per GUI event, and LC_OnUpdateGUI runs each
        /// time.
        /// </summary>
        public void OnGUI()
        {
            int idx = _listeners.Count;

            while (--idx >= 0)
            {
                if (_listeners[idx].enabled)
                {
                    _listeners[idx].lifeCycleListener.LC_OnUpdateGUI();
                }
            }
        }

        /// <summary>
        /// GameStateManager removes itself and destroys the current state from inside this loop,
        /// which only disables their entries.
        /// </summary>
        public void OnApplicationQuit()
        {
            int idx = _listeners.Count;

            while (--idx >= 0)
            {
                if (_listeners[idx].enabled)
                {
                    _listeners[idx].lifeCycleListener.LC_OnApplicationQuit();
                }
            }
        }

        /// <summary>
        /// Toggles the entry FindListener returns and ignores an unknown listener. Enabling does
        /// not take the listener off the removal queue, so it is still purged.
        /// </summary>
        public void EnableListener(ILifeCycleListener listener, bool enable)
        {
            InternalListener internalListener = FindListener(listener);

            if (internalListener != null)
            {
                internalListener.enabled = enable;
            }
        }

        /// <summary>
        /// Returns false both for a disabled entry and for a listener with no entry.
        /// </summary>
        public bool isListenerEnabled(ILifeCycleListener listener)
        {
            InternalListener internalListener = FindListener(listener);

            if (internalListener != null)
            {
                return internalListener.enabled;
            }

            return false;
        }

        /// <summary>
        /// Matches by reference from the end, so with duplicate entries the most recently added one
        /// is found.
        /// </summary>
        private InternalListener FindListener(ILifeCycleListener lifeCycleListener)
        {
            int idx = _listeners.Count;

            while (--idx >= 0)
            {
                if (_listeners[idx].lifeCycleListener == lifeCycleListener)
                {
                    return _listeners[idx];
                }
            }

            return null;
        }
    }
}
