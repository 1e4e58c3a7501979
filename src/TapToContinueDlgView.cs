/*
 * Runs the tutorial tap-to-continue popup. Create builds the view, pushes it onto the view stack,
 * hands the close, ready and skip callbacks to its handler and opens it with the message area
 * hidden. Callers then queue a TapToContinueProperties through one of the Show methods, and the
 * handler lays it out. After each visibility change the view posts LightenPermanentMask, so the
 * mask follows whether the popup is showing. Back key and orientation changes go to the handler.
 */
using System;
using cyteria.bellevo.framework;
using Game;
using UnityEngine;
using Widgets;

public class TapToContinueDlgView : BaseView
{
    public override string PrefabName => "Tutorial/TapToContinue";

    TapToContinueDlgHandler Handler => ViewHandler as TapToContinueDlgHandler;
    public override CanvasLayer CanvasLayer => CanvasLayer.PopupViewLayer;
    /// <summary>
    /// Set by either Show method; when true, the back key suspends the application instead of
    /// passing on.
    /// </summary>
    private bool _suspendOnBackKey = false;

    public static TapToContinueDlgView Create(Action closeDelegate, Action readyDelegate, Action skipDelegate)
    {
        TapToContinueDlgView view = GlobalContext.Get().NewInstance<TapToContinueDlgView>();
        ViewManager.Instance.PushView(view, null);
        view.Handler.OnSkipAction = skipDelegate;
        view.Handler.OnTapAction = closeDelegate;
        view.Handler.OnReadyDelegate = readyDelegate;
        // The message area starts hidden; ApplyProperties turns it back on when properties arrive.
        view.Handler.MessageContainer.gameObject.SetActive(false);

        view.Open();
        return view;
    }

    public override void OnShow()
    {
        Singleton<GameSignals>.Instance.OnboardingViewHasOpened.Post(this);
        base.OnShow();
    }

    private void RememberMessageProperties(TapToContinueDlgHandler.TapToContinueProperties properties)
    {
        Handler.SetNextProperties(properties);
    }
    
    /// <summary>
    /// Queues the properties and plays the handler's Darken animation. Nothing here applies them:
    /// they take effect only when the handler's OnCanChangeData or ShowNextMessage runs.
    /// </summary>
    public void ShowMessageFromDarkProperties(TapToContinueDlgHandler.TapToContinueProperties properties, bool suspendOnBackKey = false)
    {
        _suspendOnBackKey = suspendOnBackKey;
        SetArrowShouldBounce(true);
        Handler.SetNextProperties(properties);
        Handler.Darken();
    }

    private void ShowNextMessage()
    {
        // Turns the handler back on before posting, so the darkening check below sees it as
        // visible.
        Handler.ShowNextMessage();
        //First show, then darken to prevent blinkink between objects
        UpdateMainMenuDarkening();
    }

    public void ShowMessageWithProperties(TapToContinueDlgHandler.TapToContinueProperties properties, bool suspendOnBackKey = false)
    {
        // Lets the onboarding signal fade the whole popup through the handler's parent
        // CanvasGroup; OnDestroy removes the listener.
        Singleton<GameSignals>.Instance.SetVisibilityOnOnboarding.AddListener(SetParentAsHidden);
        _suspendOnBackKey = suspendOnBackKey;
        RememberMessageProperties(properties);
        SetArrowShouldBounce(true);
        ShowNextMessage();
    }

    public void SetArrowShouldBounce(bool value)
    {
        if (value)
        {
            Handler.ArrowAnimation.Play();
        }
        else
        {
            Handler.ArrowAnimation.Stop();
        }
    }
    
    public void SetParentAsHidden(bool hide)
    {
        Handler.SetParentHidden(hide);
    }

    public bool Hidden
    {
        get { return !Handler.gameObject.activeSelf; }
        // Either way the setter resets the handler's CanvasGroup alpha to 1, so only the active
        // flag decides whether it shows.
        set
        {
            Handler.gameObject.SetActive(!value);
            Handler.GetComponent<CanvasGroup>().alpha = 1;
            UpdateMainMenuDarkening();
        }
    }

    public void SetInvisible(bool value)
    {
        Handler.Invisible = value;
        UpdateMainMenuDarkening();
    }

    /// <summary>
    /// Posts true only when the handler is neither invisible nor inactive; hiding it or calling
    /// SetInvisible(true) posts false.
    /// </summary>
    private void UpdateMainMenuDarkening()
    {
        if (!Handler.Invisible && !Hidden)
        {
            Singleton<GameSignals>.Instance.LightenPermanentMask.Post(true);
        }
        else
        {
            Singleton<GameSignals>.Instance.LightenPermanentMask.Post(false);
        }
    }
    
    public void Darken()
    {
        Handler.Darken();
    }

    public override void OnOrientationChanged()
    {
        Handler.RestoreCurrent();
        base.OnOrientationChanged();
    }

    /// <summary>
    /// Returns true, marking the key as handled, only when a Show call asked for suspension and the
    /// handler object is active; otherwise false lets the key pass on.
    /// </summary>
    public override bool OnBackKey()
    {
        if (_suspendOnBackKey && Handler.gameObject.activeSelf)
        {
            GlobalContext.Get().GetInstance<ILifeCycle>().SuspendApplication();
            return true;
        }

        return false;
    }
    
    public override void OnDestroy()
    {
        Singleton<GameSignals>.Instance.SetVisibilityOnOnboarding.RemoveListener(SetParentAsHidden);
        base.OnDestroy();
    }
}
