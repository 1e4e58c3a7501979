/*
 * Keeps one current GameState and switches between states. Each state is hooked into LifeCycle
 * dispatch only while it is current, and popup and modal views are cleared on every switch. The
 * manager is itself a LifeCycle listener, so quitting the application destroys the current state
 * and shuts down the view manager.
 */
using cyteria.bellevo;
using strange.extensions.context.api;
using strange.extensions.context.impl;
using UnityEngine;

namespace cyteria.bellevo.framework
{
    public class GameStateManager : LifeCycleListener, IGameStateManager, ILoggable
    {
        public GameStateManager()
        {
            _currentState = null;
        }

        [Inject(ContextKeys.CONTEXT_VIEW)] public GameObject ContextView { get; set; }

        [Inject] public IViewManager ViewManager { get; set; }

        [Inject] public ILifeCycle LifeCycle { get; set; }

        public GameState CurrentState
        {
            get { return _currentState; }
        }

        [PostConstruct]
        public void PostConstruct()
        {
            // LifeCycle dispatches from the last entry to the first, so a state added later by
            // SetState gets each callback before the manager does.
            LifeCycle.AddListener(this);
        }

        /// <summary>
        /// The old state is unregistered before its OnDestroy, and the new one gets OnCreate before
        /// it is registered, so neither sees a callback outside that span. Passing the current
        /// state again destroys it and then recreates it.
        /// </summary>
        public void SetState(GameState newState)
        {
            if (_currentState != null)
            {
                LifeCycle.RemoveListener(_currentState);
                ViewManager.RemoveAllViews(CanvasLayer.PopupViewLayer);
                ViewManager.RemoveAllViews(CanvasLayer.ModalViewLayer);
                _currentState.OnDestroy();
                _currentState = null;
            }

            if (newState != null)
            {
                _currentState = newState;
                _currentState.OnCreate();
                LifeCycle.AddListener(_currentState);
            }
            else
            {
                ViewManager.Shutdown();
            }
        }
        
        public override void LC_OnApplicationQuit()
        {
            LifeCycle.RemoveListener(this);
            SetState(null);
        }

        private GameState _currentState;
    }
}
