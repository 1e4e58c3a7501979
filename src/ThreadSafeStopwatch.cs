/*
 * Times code that may be started and stopped on several threads, keeping one total in shared
 * ticks. Each thread has its own map from weakly referenced ThreadSafeStopwatch instances to
 * private Stopwatch objects, created on that thread's first Start. Stop and the
 * ElapsedMilliseconds read add the calling thread's elapsed time into the shared total with
 * Interlocked.Add and then reset that thread's watch, so no span is counted twice. Every method
 * acts only on the calling thread's watch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

public sealed class ThreadSafeStopwatch : IDisposable {

    /// <summary>
    /// Running total in TimeSpan ticks from all threads. It grows only through Interlocked.Add in
    /// Stop and UpdateTime and is set to zero by Reset.
    /// </summary>
    private long ticks;

    [ThreadStatic]
    private static Dictionary<WeakReference, Stopwatch> threadWatches;

    private const int threadCachePruneCount = 100; // prune cache of dead thread weakrefs every 100 watch lookups

    [ThreadStatic]
    private static int cacheCounter;

    private bool disposed;

    public ThreadSafeStopwatch() {
    }

    public float ElapsedMilliseconds {
        get {
            UpdateTime();
            // The calling thread's running time is folded in first. For example, 25000 ticks
            // divided by TicksPerMillisecond (10000) gives 2.5 ms.
            return ticks / (float)TimeSpan.TicksPerMillisecond;
        }
    }

    ~ThreadSafeStopwatch() {
        Dispose(false);
    }

    public void Dispose() {
        // Repeated Dispose calls do nothing after the first.
        if (!disposed) {
            Dispose(true);
            GC.SuppressFinalize(this);
            disposed = true;
        }
    }

    private void Dispose(bool disposing) {
        // Only the calling thread's map is touched. The new WeakReference finds the stored key
        // because the comparer matches by target, not by reference.
        if (!Environment.HasShutdownStarted) {
            Dictionary<WeakReference, Stopwatch> watches = threadWatches;
            WeakReference weakRef = new WeakReference(this);

            if (watches != null && watches.ContainsKey(weakRef)) {
                watches.Remove(weakRef);
            }
        }
    }

    private Stopwatch GetWatch() {
        if (threadWatches == null) {
            // The map is created lazily with the target-based comparer. The creating call does not
            // count towards pruning.
            threadWatches = new Dictionary<WeakReference, Stopwatch>(WeakRefEqualityComparer.Comparer);
        } else if (++cacheCounter % threadCachePruneCount == 0) {
            PruneCache();
            cacheCounter = 0;
        }

        Stopwatch rtn;
        // Returns null when this thread has never started this instance.
        if (threadWatches.TryGetValue(new WeakReference(this), out rtn)) {
            return rtn;
        } else {
            return null;
        }
    }

    private void PruneCache() {
        List<WeakReference> deadKeys = null;

        // Dead keys are collected first and removed afterwards, because changing a Dictionary
        // while enumerating its Keys throws.
        foreach (WeakReference weakRef in threadWatches.Keys) {
            if (!weakRef.IsAlive) {
                if (deadKeys == null) {
                    deadKeys = new List<WeakReference>();
                }

                deadKeys.Add(weakRef);
            }
        }

        if (deadKeys != null) {
            foreach (WeakReference weakRef in deadKeys) {
                threadWatches.Remove(weakRef);
            }
        }
    }

    public bool IsRunning {
        get {
            // Reports only the calling thread's watch, so it is false on a thread that never
            // started this instance.
            Stopwatch watch = GetWatch();
            if (watch != null) {
                return watch.IsRunning;
            }

            return false;
        }
    }

    public void Start() {
        if (disposed) {
            throw new ObjectDisposedException(this.GetType().Name);
        }

        // A thread containing a running ThreadSafeWatch should not be
        // switched as it might switch threads in the middle of the process
        // and prevent proper stopping.
        Thread.BeginThreadAffinity();
        
        // The first Start on a thread registers a new watch for this instance in that thread's
        // map.
        Stopwatch watch = GetWatch();
        if (watch == null) {
            watch = new Stopwatch();
            threadWatches.Add(new WeakReference(this), watch);
        }

        // Starting an already running watch leaves its elapsed time as it is.
        if (!watch.IsRunning) {
            watch.Start();
        }
    }

    // this may cause time inconsistency if other threads are running
    // the ThreadSafeWatch, as this only resets the time for the current
    // thread.  Prefer using Stop and Start
    public void Reset() {
        if (disposed) {
            throw new ObjectDisposedException(this.GetType().Name);
        }

        // Only this thread's watch is reset, while the shared total is zeroed. Watches still
        // running on other threads add their time later.
        Stopwatch watch = GetWatch();
        if (watch != null) {
            watch.Reset();
            
        }

        ticks = 0;
    }

    public void Stop() {
        if (disposed) {
            throw new ObjectDisposedException(this.GetType().Name);
        }

        Stopwatch watch = GetWatch();
        if (watch != null) {
            if (watch.IsRunning) {
                // Elapsed time is added atomically and the watch is reset, so the same span cannot
                // be added again.
                Interlocked.Add(ref this.ticks, watch.Elapsed.Ticks);
                watch.Reset();

                // now that the current thread is stopping its watch, it can
                // safely allow to switch threads
                Thread.EndThreadAffinity();
            }
        }
    }

    private void UpdateTime() {
        if (disposed) {
            throw new ObjectDisposedException(this.GetType().Name);
        }

        Stopwatch watch = GetWatch();
        if (watch != null) {
            if (watch.IsRunning) {
                // Reset followed by Start means the next read adds only new time. Spans running on
                // other threads are not included until those threads stop or read.
                Interlocked.Add(ref this.ticks, watch.Elapsed.Ticks);
                watch.Reset();
                watch.Start();
            }
        }
    }

    private class WeakRefEqualityComparer : IEqualityComparer<WeakReference> {
        public bool Equals(WeakReference x, WeakReference y) {
            object target1 = x.Target;
            object target2 = y.Target;
            // The targets are held in locals before the IsAlive check, so a target seen as alive
            // is not collected before use. A dead reference equals nothing, not even itself.
            if (!x.IsAlive || !y.IsAlive) {
                return false;
            }

            return target1.Equals(target2);
        }

        public int GetHashCode(WeakReference obj) {
            object target = obj.Target;

            // All dead references hash to 0.
            if (!obj.IsAlive) {
                return 0;
            }
            return target.GetHashCode();
        }


        internal static readonly WeakRefEqualityComparer Comparer = new WeakRefEqualityComparer();
    }
}
