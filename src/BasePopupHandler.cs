/*
 * Base for popup handlers that adds a one-frame hidden start, a close sound and a guard against
 * repeated closing. Open clears the sound flag, then either hides the root canvas group for one
 * frame before the appear animation or starts the animation at once. A misclick or the close
 * button sets the sound flag before Close, which plays the popup-close sound and then clears the
 * flag. The disappear callbacks set alpha to zero so the popup stays hidden.
 */
using cyteria.bellevo.framework;
using UnityEngine;
using UnityEngine.UI;
using Audio;
using DG.Tweening;

public class BasePopupHandler : BaseViewHandler
{
    public float FrameVerticalPadding = 105;

    public float MinHeight;
    public float MaxHeight;
    public RectTransform ResizableFrame;
    public RectTransform DialogContainer;
    public ScrollRect ResizableScrollArea;

    private CanvasGroup _rootCanvasGroup;

    protected virtual bool NeedDelayBeforeOpenAnim { get { return true; } }

    private CanvasGroup RootCanvasGroup
    {
        get
        {
            // Looks up the CanvasGroup once, adds one if the object has none, and caches it.
            if (_rootCanvasGroup == null)
            {
                _rootCanvasGroup = gameObject.GetComponent<CanvasGroup>();
                if (_rootCanvasGroup == null)
                {
                    _rootCanvasGroup = gameObject.AddComponent<CanvasGroup>();
                }
            }
            return _rootCanvasGroup;              
        }
    }

    private bool? _playCloseSoundFlag = null;

    public bool? PlayCloseSoundFlag
    {
        get { return _playCloseSoundFlag;}
        protected set
        {
            // Null and false are always stored, but true is stored only while the flag is null.
            // After Close sets the flag to false, it cannot become true again until Open resets it
            // to null.
            if (value != true || _playCloseSoundFlag == null)
            {
                _playCloseSoundFlag = value;
            }
        }
    }

    public override void Open()
    {
        PlayCloseSoundFlag = null;
        _isClosing = false;
        if (NeedDelayBeforeOpenAnim)
            StartAppearingAfterDelay();
        else
            StartAppearing();
    }

    private void StartAppearingAfterDelay()
    {
        // Alpha 0 hides the popup for the frame before its animation; the delayed action restores
        // the alpha and then starts appearing.
        RootCanvasGroup.alpha = 0;

        CoroutineCreator.Instance.DelayActionOneFrame(() =>
        {
            RootCanvasGroup.alpha = 1;
            StartAppearing();
        });
    }

    public override void Close()
    {
        // A Close while _isClosing is set is ignored before any sound plays.
        if (_isClosing)
            return;

        if (PlayCloseSoundFlag == true)
        {
            Singleton<AudioSignals>.Instance.PopupClose.Send();
            PlayCloseSoundFlag = false;
        }

        base.Close();
    }

    public override void OnDisappear()
    {
        RootCanvasGroup.alpha = 0;
        base.OnDisappear();
    }

    public override void OnDisappearWithIntParam(string paramName)
    {
        RootCanvasGroup.alpha = 0;
        base.OnDisappearWithIntParam(paramName);
    }

    public override void OnDisappearWithBoolParam(string paramName)
    {
        RootCanvasGroup.alpha = 0;
        base.OnDisappearWithBoolParam(paramName);
    }

    public virtual void OnMisclick()
    {
        // Ignores clicks before the popup has appeared and clicks during an immersive-mode move.
        if (!IsAppeared || Singleton<TouchEventsListener>.Instance.IsItMoveInImmersiveMode)
            return;

        PlayCloseSoundFlag = true;
        Close();
    }

    public virtual void SkipAnimation()
    {
        // Clearing Appear and calling OnAppear directly treats the popup as appeared without
        // waiting for the animation.
        Animation.SetBool("Appear", false);
        OnAppear();
    }

    public virtual void OnCloseButton()
    {
        PlayCloseSoundFlag = true;
        Close();
    }

    protected virtual void Awake()
    {
        // When an Animator is present, any CanvasGroup starts transparent and Rebind resets the
        // animator to its default values.
        Animator animator = GetComponent<Animator>();
        if (animator != null)
        {
            CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
            if (canvasGroup != null)
                canvasGroup.alpha = 0;

            animator.Rebind();
        }
    }
}
