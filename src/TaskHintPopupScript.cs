/*
 * Shows and hides a task hint bubble through the animator's isHidden flag. Each icon press toggles
 * the bubble unless an animation is still running. Opening schedules an automatic close after 2.2
 * seconds, and a new open restarts that timer. Closing always forces the hidden state, and
 * disabling the component also zeroes alpha and scale so the bubble vanishes at once.
 */
using System.Collections;
using UnityEngine;
using Widgets;

[RequireComponent(typeof(Animator))]
public class TaskHintPopupScript : MonoBehaviour
{
    public Animator _animator;

    public CanvasGroup _canvasGroup;

    public RectTransform _rectTransform;

    private bool _animationRunning = false;
    private bool _closed = false;

    private const float _openDuration = 2.2f;
    private IEnumerator _closeCoroutine;

    public Animator popupAnimator 
    {
      get
      {
        if(_animator == null)
          _animator = gameObject.GetComponent<Animator>();
        
        return _animator;
      }
    }
    
    private void OnDisable()
    {
        TriggerPopupClose(true);
    }

    public void IconPressed () 
    {
        if(!_animationRunning)
        {
            ToggleAnimation ();
            // The toggle has just run, so not closed means the bubble is now opening and needs a
            // fresh close timer.
            if (!_closed)
            {
                if(_closeCoroutine != null)
                {
                    StopCoroutine(_closeCoroutine);
                    _closeCoroutine = null;
                }

                _closeCoroutine = AutoClosePopup(_openDuration);
                StartCoroutine(_closeCoroutine);
            }
        }
    }

    private IEnumerator AutoClosePopup(float duration = _openDuration)
    {
        yield return new WaitForSeconds(duration);

        TriggerPopupClose(false);
    }

    public void AnimationCompleted () {
        _animationRunning = false;
    }

    public void OnAnimationEvent(float Value)
    {
        // Any non-zero event value ends the running state, and zero leaves it unchanged.
        if(!Value.Equals(0.0f))
        {
            _animationRunning = false;
        }
    }

    public void TriggerPopupClose(bool forceReset = false)
    {
        if(_closeCoroutine != null)
        {
            StopCoroutine(_closeCoroutine);
            _closeCoroutine = null;
        }

        ToggleAnimation(true, true);

        if(forceReset)
        {
          _canvasGroup.alpha = 0.0f;
          _rectTransform.localScale = Vector3.zero;
          _animationRunning = false;
        }
    }

    private void ToggleAnimation (bool force = false, bool setClosed = false) {
        // With force, the running flag is cleared and closed takes setClosed. Without force, the
        // flag is raised and closed flips, so a press on a hidden bubble opens it.
        _animationRunning = force ? false : true; 
        _closed = force ? setClosed : !_closed;
        popupAnimator.SetBool("isHidden", _closed);
    }
}
