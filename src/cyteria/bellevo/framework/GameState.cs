/*
 * Base class for game states, where every hook is an empty virtual method for subclasses to
 * override. GameStateManager.SetState calls OnCreate when a state becomes current and OnDestroy
 * when it is replaced. Between those two calls the state is registered with LifeCycle and receives
 * the LC_ callbacks.
 */
using strange.extensions.context.api;
using strange.extensions.context.impl;
using strange.extensions.injector.api;
using UnityEngine;

namespace cyteria.bellevo.framework
{
    public class GameState : IGameState, ILifeCycleListener, ILoggable
    {
        [Inject] public IGameStateManager GameStateManager { get; set; }

        [Inject] public IViewManager ViewManager { get; set; }

        public virtual void OnCreate()
        {
        }

        public virtual void OnDestroy()
        {
        }

        #region LifeCycleListener members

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

        #endregion
    }
}
