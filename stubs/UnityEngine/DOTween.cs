// Stand-in for the DOTween tweening library (DG.Tweening), a Unity plugin: nothing is animated, so a tween reaches its end value at once and is complete.
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public abstract partial class Tween
    {
        internal bool m_killed;

        public bool active { get { return !m_killed; } }
    }

    public partial class Tweener : Tween
    {
    }

    public static partial class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false) { if (t != null) t.m_killed = true; }
    }

    public static partial class TweenSettingsExtensions
    {
        /// <summary>The tween is already complete, so the callback runs now unless it was killed.</summary>
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && !t.m_killed && action != null) action();
            return t;
        }
    }

    public static partial class DOTweenModuleUI
    {
        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            var p = target.anchoredPosition;
            target.anchoredPosition = new Vector2(p.x, snapping ? Mathf.Round(endValue) : endValue);
            return new Tweener();
        }
    }
}
