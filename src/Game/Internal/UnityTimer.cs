/*
 * Counts IntervalMs down using the frame delta from life-cycle update callbacks and invokes
 * OnElapsedTimeEvent when the count reaches zero. Init must run first, because it registers the
 * timer with the injected LifeCycle. Start arms the timer only when an interval and a handler are
 * both set. Firing clears the running flag, so the handler has to call Start again to get repeated
 * calls.
 */
using UnityEngine;
using System;
using cyteria.bellevo.framework;

namespace Game.Internal
{
    internal class UnityTimer : LifeCycleListener
    {
        [Inject]
        public ILifeCycle LifeCycle { get; set; }
        
        private int _elapsedTimeMs;
        
        public int IntervalMs { get; set; }
        
        public Action OnElapsedTimeEvent { get; set; }

        private bool _paused = false;
        private bool _isRunning = false;
        public bool IsRunning
        {
            get { return _isRunning; }
        }

        public void Init()
        {
            LifeCycle.AddListener(this);
        }

        public void Start()
        {
            if (IntervalMs > 0 && OnElapsedTimeEvent != null)
            {
                _elapsedTimeMs = IntervalMs;
                _isRunning = true;
            }
        }

        public void Stop()
        {
            _isRunning = false;
            _elapsedTimeMs = IntervalMs;
        }

        public void Shutdown()
        {
            LifeCycle.RemoveListener(this);
        }

        public override void LC_OnUpdate(float dt)
        {
            if (!_isRunning)
            {
                return;
            }
            
            if (_elapsedTimeMs > 0)
            {
                // Frame deltas are truncated to whole milliseconds, so a dt of 0.0166 subtracts
                // 16.
                _elapsedTimeMs -= (int)(dt * 1000f);
            }
            // The count keeps falling while paused, but firing is held back until the first update
            // after the pause ends.
            if (_elapsedTimeMs <= 0 && !_paused)
            {
                if (OnElapsedTimeEvent != null)
                {
                    _isRunning = false; // let the event handler decide to restart timer when needed
                    OnElapsedTimeEvent();
                }
                
                _elapsedTimeMs = IntervalMs;
            }
        }

        public override void LC_OnPause(bool pause)
        {
            _paused = pause;
        }
    }
}
