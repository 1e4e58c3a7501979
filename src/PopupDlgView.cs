/*
 * Generic dialog with a caption, rich text and either one close button or a yes/no pair, built by
 * three factories. A press does not run its callback at once: OnButton stores a deferred action
 * and closes the handler, and OnDisappeared later starts a coroutine that runs the matching
 * callback and clears it. Each callback assignment therefore fires at most once. Taps outside the
 * dialog are ignored for the first 800 ms after creation and whenever OnMisclick is unset. The
 * dialog also closes itself on the CloseAvailablePopups and GameWindowStateAttached signals.
 */
using UnityEngine;
using cyteria.bellevo.framework;
using System.Collections;
using Game;
using Network;
using System;

public class PopupDlgView : ResizablePopupView
{
    public enum ButtonSet
    {
        Close,
        YesNo
    }

    public enum Button
    {
        Close,
        Yes,
        No,
        Misclick,
        CloseCross
    }

    /// <summary>
    /// Set by OnButton and consumed once by OnDisappeared after the close finishes.
    /// </summary>
    private System.Action actionOnViewClosing;

    private const float CONTENT_EXTRA_SPACE = 10f;

    public override string PrefabName
    {
        get
        {
            return "Popup/PopupDialog";
        }
    }

    private PopupDlgHandler Handler { get { return ViewHandler as PopupDlgHandler; } }
    public Action OnClose;
    public Action OnYes;
    public Action OnNo;
    public Action OnMisclick;

    public Action OnBackKeyPressed;
    /// <summary>
    /// When true, OnBackKey returns false without calling OnBackKeyPressed or the base handling.
    /// </summary>
    private bool lockBackButton = false;
    private bool _showOnGameBoard;
    public override string ParentName
    {
        get
        {
            // Set only by CreateYesNoGameBoard, before the view is pushed and opened, so
            // ParentName returns the game board container path from the moment the view is pushed.
            return _showOnGameBoard ? Utils.UIUtils.GetPopupContainerPath(false) : base.ParentName;
        }
    }
    #region init
    public override void OnCreate()
    {
        Singleton<UISignals>.Instance.CloseAvailablePopups.AddListener(CloseOnSignal);
        Singleton<UISignals>.Instance.GameWindowStateAttached.AddListener(CloseOnSignal);
        // The stopwatch starts at creation and feeds AreActionsAvailable, so OnButton must not run
        // before OnCreate.
        _stopWatch = new System.Diagnostics.Stopwatch();
        _stopWatch.Start();
        base.OnCreate();
    }

    public override void OnDestroy()
    {
        Singleton<UISignals>.Instance.CloseAvailablePopups.RemoveListener(CloseOnSignal);
        Singleton<UISignals>.Instance.GameWindowStateAttached.RemoveListener(CloseOnSignal);
        base.OnDestroy();
    }

    private void CloseOnSignal()
    {
        Close();
    }

    public override bool OnBackKey()
    {
        if (lockBackButton)
            return false;
        if (OnBackKeyPressed != null)
            OnBackKeyPressed();
        return base.OnBackKey();
    }


    protected override void ResetFrame()
    {
        base.ResetFrame();
    }

    protected void SetText(string Caption, string Text, TextAnchor textAnchor = TextAnchor.MiddleCenter)
    {
        Handler.Caption.text = Caption;
        Handler.RichText.SetText(Text, textAnchor);
        ResetFrame();
    }

    public void SetTextAlignement(TextAnchor alignmenet)
    {
        Handler.RichText.SetTextAlignement(alignmenet);
        ResetFrame();
    }

    public void HideCrossButton()
    {
        Handler.CrossButton.SetGameObjectActive(false);
    }

    protected void SetCloseButton(string ButtonClose)
    {
        Handler.LeftButton.gameObject.SetActive(false);
        Handler.RigthButton.gameObject.SetActive(false);
        Handler.CenterButtonText.text = ButtonClose;
    }

    private void SetYesNoButtons(string ButtonYes, string ButtonNo)
    {
        // Both the normal and the alternate buttons get the same labels, so
        // SetYesNoAlternateButtons can switch to them without setting the text again.
        Handler.LeftButtonText.text = Handler.LeftAltButtonText.text = ButtonNo;
        Handler.RigthButtonText.text = Handler.RightAltButtonText.text = ButtonYes;
        Handler.CenterButton.gameObject.SetActive(false);
    }

    private void SetYesNoAlternateButtons()
    {
        Handler.LeftButton.gameObject.SetActive(false);
        Handler.RigthButton.gameObject.SetActive(false);
        Handler.LeftAltButton.gameObject.SetActive(true);
        Handler.RightAltButton.gameObject.SetActive(true);
    }

    public static PopupDlgView Create(string Caption, string Text, string ButtonClose, bool addEmptyMisclick = true, TextAnchor messageTextAnchor = TextAnchor.MiddleCenter, bool hideCrossButton = false, bool lockBack = false)
    {
        PopupDlgView result = PopupView.ShowPopup<PopupDlgView>();
        result.SetText(Caption, Text, messageTextAnchor);
        result.SetCloseButton(ButtonClose);
        if (addEmptyMisclick)
            result.OnMisclick = () => { };
        if (hideCrossButton)
            result.HideCrossButton();
        result.lockBackButton = lockBack;
        return result;
    }


    public static PopupDlgView CreateYesNo(string Caption, string Text, string ButtonYes, string ButtonNo, bool addEmptyMisclick = true, bool useAlternate = false)
    {
        PopupDlgView result = PopupView.ShowPopup<PopupDlgView>();
        result.SetText(Caption, Text);
        result.SetYesNoButtons(ButtonYes, ButtonNo);
        if (addEmptyMisclick)
            result.OnMisclick = () => { };
        if (useAlternate)
            result.SetYesNoAlternateButtons();
        return result;
    }

    public static PopupDlgView CreateYesNoGameBoard(string Caption, string Text, string ButtonYes, string ButtonNo, bool addEmptyMisclick = true)
    {
        PopupDlgView result = GlobalContext.Get().NewInstance<PopupDlgView>();
        result._showOnGameBoard = true;
        ViewManager.Instance.PushView(result);
        result.Open();
        result.SetText(Caption, Text);
        result.SetYesNoButtons(ButtonYes, ButtonNo);
        if (addEmptyMisclick)
            result.OnMisclick = () => { };
        return result;
    }

    #endregion

    #region callbacks
    private const long INACTIVE_TIME_MILLIS = 800;

    private System.Diagnostics.Stopwatch _stopWatch;

    public void OnButton(Button buttonPressed) {
        // AreActionsAvailable is evaluated for every button, but only Misclick is blocked during
        // the first 800 ms; Yes, No, Close and CloseCross pass at any time.
        if (!AreActionsAvailable() && buttonPressed == Button.Misclick)
            return;
        // A Misclick with no OnMisclick set does nothing. Every other button closes the dialog,
        // and CloseCross does so even when OnMisclick is null.
        if (buttonPressed != Button.Misclick || OnMisclick != null)
        {
            // The coroutine is started only once the view has disappeared, so callbacks run after
            // the dialog is gone.
            actionOnViewClosing = () => ViewHandler.StartCoroutine(OnButtonPressedAction(buttonPressed));
            ViewHandler.Close();
        }
    }

    protected virtual void DoClose()
    {
        if (OnClose != null)
        {
            OnClose();
            // Clearing the delegate after the call means a second trigger of the same button finds
            // nothing to run.
            OnClose = null;
        }
    }
    
    protected virtual void DoNo()
    {
        if (OnNo != null)
        {
            OnNo();
            OnNo = null;
        }
    }
    protected virtual void DoYes()
    {
        if (OnYes != null)
        {
            OnYes();
            OnYes = null;
        }
    }
    protected virtual void DoMisclick()
    {
        if (OnMisclick != null)
        {
            OnMisclick();
            OnMisclick = null;
        }
    }

    private IEnumerator OnButtonPressedAction(Button buttonPressed)
    {
        switch (buttonPressed)
        {
            case Button.Close:
                DoClose();
                break;
            case Button.No:
                DoNo();
                break;
            case Button.Yes:
                DoYes();
                break;
            case Button.Misclick:
                DoMisclick();
                break;
            // The cross button shares the misclick callback; there is no separate callback for it.
            case Button.CloseCross:
                DoMisclick();
                break;
        }
        yield return null;
    }

    private bool AreActionsAvailable()
    {
        // Stopping and then restarting keeps the count running while it is under 800 ms. Once 800
        // ms have passed the watch stays stopped, so the elapsed time stays at or above the limit
        // and later calls keep returning true. Example: a tap at 500 ms returns false, and one at
        // 900 ms returns true.
        _stopWatch.Stop();
        if(_stopWatch.ElapsedMilliseconds < INACTIVE_TIME_MILLIS)
        {
            _stopWatch.Start();
            return false;
        }
        return true;
    }
    #endregion
    public override void OnDisappeared()
    {
        base.OnDisappeared();
        if (actionOnViewClosing != null)
        {
            actionOnViewClosing();
            actionOnViewClosing = null;
        }
    }
}
