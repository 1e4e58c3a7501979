// Stand-in for the Unity engine (host program): MonoBehaviour, its messages found by name (Messages) and the wake/enable/disable/destroy rules (Lifecycle).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {
        internal bool m_awoken, m_started, m_enableCalled;

        public bool useGUILayout { get; set; } = true;

        public static void print(object message) { Debug.Log(message); }

        // ---- coroutines (run by Coroutines) ----
        public Coroutine StartCoroutine(IEnumerator routine) { return Coroutines.Start(this, routine, null); }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Messages.FindByName(GetType(), methodName, value != null);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            IEnumerator e;
            try { e = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null); }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex, this); return null; }
            return Coroutines.Start(this, e, methodName);
        }

        [Obsolete] public Coroutine StartCoroutine_Auto(IEnumerator routine) { return StartCoroutine(routine); }

        public void StopCoroutine(IEnumerator routine) { Coroutines.Stop(this, c => c.m_root == routine); }
        public void StopCoroutine(Coroutine routine) { Coroutines.Stop(this, c => c == routine); }
        public void StopCoroutine(string methodName) { Coroutines.Stop(this, c => c.m_methodName == methodName); }
        public void StopAllCoroutines() { Coroutines.Stop(this, c => true); }

        // ---- invoke ----
        public void Invoke(string methodName, float time) { Invoker.Add(this, methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { Invoker.Add(this, methodName, time, repeatRate); }
        public void CancelInvoke() { Invoker.Cancel(this, null); }
        public void CancelInvoke(string methodName) { Invoker.Cancel(this, methodName); }
        public bool IsInvoking() { return Invoker.IsInvoking(this, null); }
        public bool IsInvoking(string methodName) { return Invoker.IsInvoking(this, methodName); }
    }

    // Finds messages by name on a behaviour's type (any access level, base classes included), cached per type.
    internal static partial class Messages
    {
        static readonly ConcurrentDictionary<(Type, string, int), MethodInfo> s_cache = new ConcurrentDictionary<(Type, string, int), MethodInfo>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // argCount: 0 = no parameter, 1 = one parameter, -1 = either (no-parameter version preferred)
        internal static MethodInfo Find(Type type, string name, int argCount)
        {
            return s_cache.GetOrAdd((type, name, argCount), key =>
            {
                for (var t = key.Item1; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    var ms = t.GetMethods(Flags).Where(m => m.Name == key.Item2 && !m.IsGenericMethodDefinition).ToArray();
                    var m0 = ms.FirstOrDefault(m => m.GetParameters().Length == 0);
                    var m1 = ms.FirstOrDefault(m => m.GetParameters().Length == 1);
                    if (key.Item3 == 0 && m0 != null) return m0;
                    if (key.Item3 == 1 && m1 != null) return m1;
                    if (key.Item3 == -1 && (m0 ?? m1) != null) return m0 ?? m1;
                }
                return null;
            });
        }

        internal static MethodInfo FindByName(Type type, string name, bool withArg)
        {
            return withArg ? (Find(type, name, 1) ?? Find(type, name, 0)) : (Find(type, name, 0) ?? Find(type, name, 1));
        }

        internal static bool Has(MonoBehaviour mb, string name) { return Find(mb.GetType(), name, 0) != null; }

        // Calls a no-parameter message; exceptions are logged. A Start that returns IEnumerator runs as a coroutine.
        internal static void Send(MonoBehaviour mb, string name)
        {
            var m = Find(mb.GetType(), name, 0);
            if (m == null) return;
            object r = Call(mb, m, null);
            if (r is IEnumerator e && name == "Start") Coroutines.Start(mb, e, null);
        }

        internal static void Send(MonoBehaviour mb, string name, bool arg)
        {
            var m = Find(mb.GetType(), name, 1);
            if (m != null && m.GetParameters()[0].ParameterType == typeof(bool)) Call(mb, m, new object[] { arg });
            else if ((m = Find(mb.GetType(), name, 0)) != null) Call(mb, m, null);
        }

        // For SendMessage: true when the behaviour has the method.
        internal static bool SendWithValue(MonoBehaviour mb, string name, object value)
        {
            var m = FindByName(mb.GetType(), name, value != null);
            if (m == null) return false;
            var ps = m.GetParameters();
            object r = Call(mb, m, ps.Length == 1 ? new[] { value } : null);
            if (r is IEnumerator e) Coroutines.Start(mb, e, null);
            return true;
        }

        internal static object Call(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex, target as Object); }
            catch (Exception ex) { Debug.LogException(ex, target as Object); }
            return null;
        }
    }

    // Unity's rules for Awake/OnEnable/OnDisable/OnDestroy.
    internal static partial class Lifecycle
    {
        internal static void Wake(MonoBehaviour mb)
        {
            if (mb.m_destroyed) return;
            if (!mb.m_awoken)
            {
                mb.m_awoken = true;
                Messages.Send(mb, "Awake");
            }
            if (mb.m_enabled && !mb.m_destroyed && !mb.m_enableCalled && mb.m_gameObject.activeInHierarchy)
                Enable(mb);
        }

        internal static void Enable(MonoBehaviour mb)
        {
            if (!mb.m_awoken) { Wake(mb); return; }
            if (mb.m_enableCalled) return;
            mb.m_enableCalled = true;
            Messages.Send(mb, "OnEnable");
        }

        internal static void Disable(MonoBehaviour mb)
        {
            if (!mb.m_enableCalled) return;
            mb.m_enableCalled = false;
            Messages.Send(mb, "OnDisable");
        }

        // go's activeInHierarchy changed: walk the part of its tree whose state changed with it.
        internal static void ActiveChanged(GameObject go, bool active)
        {
            foreach (var c in go.m_components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.m_destroyed) continue;
                if (active) Wake(mb);
                else
                {
                    Disable(mb);
                    Coroutines.Stop(mb, x => true);
                }
            }
            foreach (var child in go.m_transform.m_children.ToArray())
                if (child.m_gameObject.m_activeSelf && !child.m_gameObject.m_destroyed)
                    ActiveChanged(child.m_gameObject, active);
        }

        internal static void DestroyBehaviour(MonoBehaviour mb)
        {
            if (mb.m_destroyed) return;
            Disable(mb);
            Coroutines.Stop(mb, x => true);
            Invoker.Cancel(mb, null);
            if (mb.m_awoken) Messages.Send(mb, "OnDestroy");
            mb.m_destroyed = true;
            PlayerLoop.Unregister(mb);
        }
    }
}
