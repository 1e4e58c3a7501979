/*
 * Gives every ILifeCycleListener callback an empty virtual body, so a subclass such as
 * GameStateManager overrides only the callbacks it needs.
 */
using UnityEngine;

namespace cyteria.bellevo.framework
{
    public class LifeCycleListener : ILifeCycleListener
    {
        public virtual void LC_OnPause(bool pause)
        {
        }

        public virtual void LC_OnFocusChanged(bool focus)
        {
        }

        public virtual void LC_OnScreenSizeChanged(int screenWidth, int screenHeight)
        {
        }

        public virtual void LC_OnUpdate(float dt)
        {
        }

        public virtual void LC_OnUpdateGUI()
        {
        }

        public virtual void LC_OnApplicationQuit()
        {
        }

        public virtual void LC_OnTouch(TouchPhase touchPhase, Vector2 position, int touchID)
        {
        }
    }
}
