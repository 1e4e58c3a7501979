using System;
using System.Collections;
using UnityEngine;

namespace cyteria.bellevo.framework
{
    /// <summary>
    /// Runs delayed actions as coroutines on the context view, for classes that are no
    /// MonoBehaviour.
    /// </summary>
    public class CoroutineCreator : MonoBehaviour
    {
        /// <summary>
        /// Set by the latest Awake, and null until an instance has woken.
        /// </summary>
        public static CoroutineCreator Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        public Coroutine DelayAction(Action action, float seconds)
        {
            return StartCoroutine(DelayActionRoutine(action, seconds));
        }

        public Coroutine DelayActionOneFrame(Action action)
        {
            return DelayActionNumberOfFrames(action, 1);
        }

        /// <summary>
        /// With frames of 0 or less the routine never yields, so the action runs inside
        /// StartCoroutine before this returns.
        /// </summary>
        public Coroutine DelayActionNumberOfFrames(Action action, int frames)
        {
            return StartCoroutine(DelayActionFramesRoutine(action, frames));
        }

        public Coroutine DelayActionEndOfFrame(Action action)
        {
            return StartCoroutine(DelayActionEndOfFrameRoutine(action));
        }

        private IEnumerator DelayActionRoutine(Action action, float seconds)
        {
            // WaitForSeconds follows scaled time, so a time scale of 0 holds the action back.
            yield return new WaitForSeconds(seconds);
            action();
        }

        private IEnumerator DelayActionFramesRoutine(Action action, int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                yield return null;
            }

            action();
        }

        private IEnumerator DelayActionEndOfFrameRoutine(Action action)
        {
            yield return new WaitForEndOfFrame();
            action();
        }
    }
}
