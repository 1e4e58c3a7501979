// Stand-in for the Unity engine (host program): coroutines, yield instructions, AsyncOperation and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class YieldInstruction { }

    public sealed partial class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_root;
        internal string m_methodName;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;
        // what the coroutine waits for
        internal Coroutines.Wait m_wait;
        internal double m_resumeAt;
        internal bool m_realtime;
        internal object m_waitObject;
        internal int m_readyFrame;

        internal Coroutine() { }
    }

    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed partial class WaitForEndOfFrame : YieldInstruction { }

    public sealed partial class WaitForFixedUpdate : YieldInstruction { }

    public abstract partial class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public partial class WaitForSecondsRealtime : CustomYieldInstruction
    {
        double m_until = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                if (m_until < 0) m_until = Time.RealNow + waitTime;
                bool wait = Time.RealNow < m_until;
                if (!wait) m_until = -1;
                return wait;
            }
        }
    }

    public sealed partial class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_predicate;
        public WaitUntil(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting { get { return !m_predicate(); } }
    }

    public sealed partial class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_predicate;
        public WaitWhile(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting { get { return m_predicate(); } }
    }

    public partial class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> m_completed;
        public bool isDone { get; internal set; }
        /// <summary>
        /// Jumps from 0 to 1 on completion. Unity reports intermediate progress, which holds at 0.9
        /// while scene activation is held back.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
        public int priority { get; set; }
        /// <summary>
        /// Stored but ignored here: Complete finishes regardless. In Unity, false keeps a scene
        /// load from finishing.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); else m_completed += value; }
            remove { m_completed -= value; }
        }

        internal void Complete()
        {
            if (isDone) return;
            isDone = true;
            m_completed?.Invoke(this);
        }
    }

    // Runs the coroutines of all behaviours; called by PlayerLoop.
    internal static partial class Coroutines
    {
        internal enum Wait { NextFrame, Seconds, EndOfFrame, Coroutine, Async }

        static readonly List<Coroutine> s_all = new List<Coroutine>();

        internal static int Count { get { return s_all.Count; } }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            if (owner == null || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + (owner != null ? owner.name : "null") + "' is inactive!");
                return null;
            }
            var c = new Coroutine { m_owner = owner, m_root = routine, m_methodName = methodName };
            c.m_stack.Push(routine);
            s_all.Add(c);
            Advance(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (var c in s_all.ToArray())
                if (ReferenceEquals(c.m_owner, owner) && !c.m_done && match(c)) Finish(c);
        }

        internal static void StopAll()
        {
            foreach (var c in s_all.ToArray()) Finish(c);
            s_all.Clear();
        }

        static void Finish(Coroutine c)
        {
            c.m_done = true;
            c.m_stack.Clear();
            s_all.Remove(c);
        }

        // Runs c until its next yield (or its end) and records what it waits for.
        static void Advance(Coroutine c)
        {
            while (!c.m_done)
            {
                if (c.m_owner.m_destroyed || !c.m_owner.gameObject.activeInHierarchy) { Finish(c); return; }
                var top = c.m_stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex)
                {
                    Debug.LogException(ex, c.m_owner);
                    Finish(c);
                    return;
                }
                if (c.m_done) return;
                if (!more)
                {
                    c.m_stack.Pop();
                    if (c.m_stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                object y = top.Current;
                c.m_readyFrame = Time.frameCount + 1;
                c.m_waitObject = null;
                switch (y)
                {
                    case null:
                        c.m_wait = Wait.NextFrame;
                        return;
                    case WaitForSeconds w:
                        c.m_wait = Wait.Seconds;
                        c.m_resumeAt = Time.timeAsDouble + w.m_Seconds;
                        return;
                    case WaitForEndOfFrame _:
                        c.m_wait = Wait.EndOfFrame;
                        c.m_readyFrame = Time.frameCount;
                        return;
                    case Coroutine other:
                        c.m_wait = Wait.Coroutine;
                        c.m_waitObject = other;
                        c.m_readyFrame = Time.frameCount;
                        return;
                    case AsyncOperation op:
                        c.m_wait = Wait.Async;
                        c.m_waitObject = op;
                        c.m_readyFrame = Time.frameCount;
                        return;
                    case IEnumerator nested:
                        c.m_stack.Push(nested);
                        continue;
                    // WaitForFixedUpdate also lands here, so it resumes after the next Update
                    // pass. Unity resumes it after the next FixedUpdate.
                    default:
                        c.m_wait = Wait.NextFrame;
                        return;
                }
            }
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            if (endOfFrame) return c.m_wait == Wait.EndOfFrame && Time.frameCount >= c.m_readyFrame;
            switch (c.m_wait)
            {
                case Wait.NextFrame: return Time.frameCount >= c.m_readyFrame;
                case Wait.Seconds: return Time.timeAsDouble >= c.m_resumeAt && Time.frameCount >= c.m_readyFrame;
                case Wait.Coroutine: return ((Coroutine)c.m_waitObject).m_done;
                case Wait.Async: return ((AsyncOperation)c.m_waitObject).isDone;
                default: return false;
            }
        }

        // One pass over the coroutines (after Update, or at the end of the frame).
        internal static void Run(bool endOfFrame)
        {
            foreach (var c in s_all.ToArray())
            {
                if (c.m_done) continue;
                if (c.m_owner.m_destroyed || !c.m_owner.gameObject.activeInHierarchy) { Finish(c); continue; }
                if (Ready(c, endOfFrame)) Advance(c);
            }
        }
    }

    // Invoke / InvokeRepeating.
    internal static partial class Invoker
    {
        partial class Entry { public MonoBehaviour owner; public string method; public double due; public float repeat; public bool cancelled; }

        static readonly List<Entry> s_entries = new List<Entry>();

        internal static void Add(MonoBehaviour owner, string method, float time, float repeat)
        {
            s_entries.Add(new Entry { owner = owner, method = method, due = Time.timeAsDouble + Math.Max(0f, time), repeat = repeat });
        }

        internal static void Cancel(MonoBehaviour owner, string method)
        {
            foreach (var e in s_entries.ToArray())
                if (ReferenceEquals(e.owner, owner) && (method == null || e.method == method))
                {
                    e.cancelled = true;
                    s_entries.Remove(e);
                }
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return s_entries.Any(e => ReferenceEquals(e.owner, owner) && (method == null || e.method == method));
        }

        internal static void Clear() { s_entries.Clear(); }

        internal static void Run()
        {
            foreach (var e in s_entries.ToArray())
            {
                if (e.cancelled || Time.timeAsDouble < e.due) continue;
                if (e.owner.m_destroyed) { s_entries.Remove(e); continue; }
                if (e.repeat > 0) e.due += e.repeat;
                else s_entries.Remove(e);
                var m = Messages.Find(e.owner.GetType(), e.method, 0);
                if (m == null) { Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called."); continue; }
                Messages.Call(e.owner, m, null);
            }
        }
    }
}
