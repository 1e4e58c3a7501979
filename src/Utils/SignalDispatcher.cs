using System;
using System.Collections.Generic;
using cyteria.bellevo.framework;
using strange.extensions.signal.impl;
using UnityEngine;

namespace Utils
{
    /// <summary>
    /// Queues signals with their arguments and dispatches them on the next update, on the main
    /// thread. Posting is safe from any thread; signals posted before Initialize wait for it.
    /// </summary>
    public class SignalDispatcher : Singleton<SignalDispatcher>, IInitializable, ILifeCycleListener, ILoggable
    {
        /// <summary>
        /// One pending dispatch. Signal and Arguments are kept only so the Once variants can find
        /// duplicates.
        /// </summary>
        private class QueuedSignal
        {
            public object Signal;

            public object[] Arguments;

            public Action Dispatch;

            public bool IsSame(object signal, object[] arguments)
            {
                // Signals match by reference and arguments by Equals, so two boxed equal values
                // count as the same.
                if (Signal != signal || Arguments.Length != arguments.Length)
                {
                    return false;
                }

                for (int i = 0; i < arguments.Length; i++)
                {
                    if (!Equals(Arguments[i], arguments[i]))
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        private readonly List<QueuedSignal> _queue = new List<QueuedSignal>();

        private readonly object _lock = new object();

        [Inject]
        public ILifeCycle LifeCycle { get; set; }

        public void Initialize(InstanceInitializedCallback initializedCallback = null)
        {
            // Queued signals are dispatched only once the life cycle calls LC_OnUpdate on this
            // listener.
            LifeCycle.AddListener(this);

            if (initializedCallback != null)
            {
                initializedCallback(this);
            }
        }

        public void AddSignalToQueue(Signal signal)
        {
            Enqueue(signal, new object[0], signal.Dispatch, false);
        }

        public void AddSignalToQueue<T>(Signal<T> signal, T t)
        {
            // The lambda keeps the values passed at posting time, and Dispatch later receives
            // those values.
            Enqueue(signal, new object[] { t }, () => signal.Dispatch(t), false);
        }

        public void AddSignalToQueue<T, U>(Signal<T, U> signal, T t, U u)
        {
            Enqueue(signal, new object[] { t, u }, () => signal.Dispatch(t, u), false);
        }

        public void AddSignalToQueue<T, U, V>(Signal<T, U, V> signal, T t, U u, V v)
        {
            Enqueue(signal, new object[] { t, u, v }, () => signal.Dispatch(t, u, v), false);
        }

        public void AddSignalToQueue<T, U, V, W>(Signal<T, U, V, W> signal, T t, U u, V v, W w)
        {
            Enqueue(signal, new object[] { t, u, v, w }, () => signal.Dispatch(t, u, v, w), false);
        }

        /// <summary>
        /// Skipped when the same signal with equal arguments is already waiting in the queue.
        /// </summary>
        public void AddSignalToQueueOnce(Signal signal)
        {
            Enqueue(signal, new object[0], signal.Dispatch, true);
        }

        public void AddSignalToQueueOnce<T>(Signal<T> signal, T t)
        {
            Enqueue(signal, new object[] { t }, () => signal.Dispatch(t), true);
        }

        public void AddSignalToQueueOnce<T, U>(Signal<T, U> signal, T t, U u)
        {
            Enqueue(signal, new object[] { t, u }, () => signal.Dispatch(t, u), true);
        }

        public void AddSignalToQueueOnce<T, U, V>(Signal<T, U, V> signal, T t, U u, V v)
        {
            Enqueue(signal, new object[] { t, u, v }, () => signal.Dispatch(t, u, v), true);
        }

        public void AddSignalToQueueOnce<T, U, V, W>(Signal<T, U, V, W> signal, T t, U u, V v, W w)
        {
            Enqueue(signal, new object[] { t, u, v, w }, () => signal.Dispatch(t, u, v, w), true);
        }

        private void Enqueue(object signal, object[] arguments, Action dispatch, bool once)
        {
            lock (_lock)
            {
                // The duplicate scan holds the lock and walks the whole queue, so its cost grows
                // with the queue length.
                if (once && _queue.Exists(queued => queued.IsSame(signal, arguments)))
                {
                    return;
                }

                _queue.Add(new QueuedSignal { Signal = signal, Arguments = arguments, Dispatch = dispatch });
            }
        }

        /// <summary>
        /// Only what was queued before this update runs now; signals posted by the listeners wait
        /// for the next one.
        /// </summary>
        public void LC_OnUpdate(float dt)
        {
            QueuedSignal[] pending;

            lock (_lock)
            {
                // Copying and clearing under the lock, then dispatching outside it, lets listeners
                // post again without deadlock. Those posts go to the fresh queue for the next
                // update.
                pending = _queue.ToArray();
                _queue.Clear();
            }

            foreach (QueuedSignal queued in pending)
            {
                try
                {
                    queued.Dispatch();
                }
                catch (Exception e)
                {
                    // A throwing listener is logged, and the remaining signals of this batch still
                    // dispatch.
                    Debug.LogException(e);
                }
            }
        }

        public void LC_OnPause(bool pause)
        {
        }

        public void LC_OnFocusChanged(bool focus)
        {
        }

        public void LC_OnScreenSizeChanged(int screenWidth, int screenHeight)
        {
        }

        public void LC_OnUpdateGUI()
        {
        }

        public void LC_OnApplicationQuit()
        {
        }

        public void LC_OnTouch(TouchPhase touchPhase, Vector2 position, int touchID)
        {
        }
    }
}
