// Stand-in for the Unity engine (host program): UnityEngine.Events — UnityAction delegates and UnityEvent with runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// Holds the runtime listeners. There are no persistent (inspector-wired) listeners: prefabs
    /// carry no call data. Invoke works on a copy, so a listener may add or remove listeners.
    /// An exception from a listener propagates to the caller, as in the engine.
    /// </summary>
    [Serializable]
    public abstract partial class UnityEventBase
    {
        private readonly List<Delegate> m_Calls = new List<Delegate>();

        protected void AddCall(Delegate call)
        {
            if (call != null)
                m_Calls.Add(call);
        }

        protected void RemoveCall(Delegate call)
        {
            if (call == null)
                return;
            int index = m_Calls.IndexOf(call);
            if (index >= 0)
                m_Calls.RemoveAt(index);
        }

        protected Delegate[] GetCalls()
        {
            return m_Calls.ToArray();
        }

        public void RemoveAllListeners()
        {
            m_Calls.Clear();
        }

        public int GetPersistentEventCount()
        {
            return 0;
        }
    }

    [Serializable]
    public partial class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddCall(call); }
        public void RemoveListener(UnityAction call) { RemoveCall(call); }

        public void Invoke()
        {
            foreach (var call in GetCalls())
                ((UnityAction)call)();
        }
    }

    [Serializable]
    public partial class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }

        public void Invoke(T0 arg0)
        {
            foreach (var call in GetCalls())
                ((UnityAction<T0>)call)(arg0);
        }
    }
}
