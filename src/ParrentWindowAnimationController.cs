/*
 * Slides a parent window between left, centre and right sections by setting the animator integer
 * WindowState. AnimateTo plays the slide after a short delay, showing FullScreenCover and
 * signalling ads and audio; the animation's TransitionComplete then hides the cover and fires
 * AnimationComplete. MoveTo jumps at once through the Skip trigger and cancels any pending delayed
 * start. Section indices are remapped in landscape, so an orientation change re-applies the
 * current section.
 */
using cyteria.bellevo.framework;
using UnityEngine.EventSystems;
using UnityEngine;
using System;

public class ParrentWindowAnimationController : UIBehaviour, ILoggable
{
    public Action AnimationComplete;
    public GameObject FullScreenCover;

    const float DELAY_BEFORE_START_ANIM = 0.15f;
    const int NON_ANIMATED_ADDITION = 10;

    enum Section
    {
        Left,
        Center,
        Right
    }

    [SerializeField]
    private AnimationHandler _animationHandler;
    /// <summary>
    /// Handle of the pending delayed start, which MoveTo stops so that a delayed slide does not run
    /// after a jump.
    /// </summary>
    private Coroutine _currentCoroutine;
    private Section _currentSection;

    public void OnOrientationChanged ()
    {
        MoveTo (_currentSection);
    }

    private void MoveTo (Section section)
    {
        _currentSection = section;

        if (_currentCoroutine != null)
        {
            CoroutineCreator.Instance.StopCoroutine (_currentCoroutine);
            _currentCoroutine = null;
        }

        FullScreenCover.SetActive (false);

        StartTransition (GetTransitionIndex (section), true);
    }

    private void AnimateTo (Section section)
    {
        if (FullScreenCover != null)
        {
            FullScreenCover.SetActive (true);
        }

        if (_currentSection != section)
        {
            _currentSection = section;
            int transitionIndex = GetTransitionIndex (section);
            // Compared with the animator's current state because remapping can give different
            // sections the same index; in landscape, Left and Center both map to 0, so that switch
            // completes at once without sliding.
            var curTransitionIndex = _animationHandler.GetInteger ("WindowState");

            if (transitionIndex != curTransitionIndex)
            {
                Singleton<Ads.AdSignals>.Instance.ParentWindowAnimationStarted.Send ();

                Singleton<Audio.AudioSignals>.Instance.Slide.Send ();

                _currentCoroutine = cyteria.bellevo.framework.CoroutineCreator.Instance.DelayAction (() =>
                {
                    StartTransition (transitionIndex);
                }, DELAY_BEFORE_START_ANIM);
            }
            else
            {
                // Also reached when the section is unchanged, so in both cases AnimationComplete
                // fires and the cover is hidden.
                TransitionComplete ();
            }
        }
        else
        {
            TransitionComplete ();
        }
    }

    public void AnimateToLeft ()
    {
        AnimateTo (Section.Left);
    }

    public void AnimateToCenter ()
    {
        AnimateTo (Section.Center);
    }

    public void AnimateToRight ()
    {
        AnimateTo (Section.Right);
    }

    public void MoveToCenter ()
    {
        MoveTo (Section.Center);
    }

    private void StartTransition (int transitionIndex, bool skipAnimation = false)
    {
        if (skipAnimation == true)
        {
            _animationHandler.SetTrigger ("Skip");
        }

        _animationHandler.SetInteger ("WindowState", transitionIndex);
    }

    /// <summary>
    /// Enum order gives Left 0, Center 1 and Right 2.
    /// </summary>
    private int GetTransitionIndex (Section section)
    {
        var transitionIndex = section;
        // если ориентация горизонтальная, то мы делаем анимацию, будто показываем только левую и центральную панель. Поэтому сдвигаем все в лево
        if (Singleton<DisplayManager>.Instance.IsLandscape == true)
        {
            if (section == Section.Center)
            {
                transitionIndex = Section.Left;
            }
            else if (section == Section.Right)
            {
                transitionIndex = Section.Center;
            }
        }

        return (int)transitionIndex;
    }

    // Methods are called from animation
    public void TransitionComplete ()
    {
        // Sent even when no slide started, because AnimateTo calls this directly for unchanged
        // sections.
        Singleton<Ads.AdSignals>.Instance.ParentWindowAnimationStopped.Send ();

        if (AnimationComplete != null)
        {
            AnimationComplete ();
        }

        if (FullScreenCover != null)
        {
            FullScreenCover.SetActive (false);
        }
    }
}
