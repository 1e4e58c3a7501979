/*
 * Shows a resizable popup saying the game is waiting for users to join, naming the timer speed and
 * word list. Create shows the popup and builds its text, and the text is built again when the
 * language changes. The popup closes when TimerModeLandingPageClose arrives, recording whether a
 * user connected, or when the user closes it, which sends TimerModeLandingPageLeave. On destroy it
 * removes its listeners and posts TimerModeLandingPageClosed with the recorded flag.
 */
using cyteria.bellevo.framework;
using Game;
using RemoteConstants;
using UnityEngine;
using Utils;

public class AwaitingUserDlgView : ResizablePopupView
{
    public override string PrefabName { get { return "Popup/AwaitingOpponentPopup"; } }
    private AwaitingUserDlgHandler Handler { get { return ViewHandler as AwaitingUserDlgHandler; } }
    private Dictionary.DictType _dictionaryType;

    public System.Action OnClose;
    /// <summary>
    /// Set by the first external close so that later close signals are ignored.
    /// </summary>
    private bool _closed = false;
    private bool _isUserConnected = false;

    private string _speedAsString = string.Empty;

    public static AwaitingUserDlgView Create(string speedAsString, Dictionary.DictType dictionaryType)
    {
        var res = ShowPopup<AwaitingUserDlgView>(null);
        res._speedAsString = speedAsString;
        res._dictionaryType = dictionaryType;
        res.UpdateInfo();
        return res;
    }

    public override void OnCreate()
    {
        Singleton<GameSignals>.Instance.LanguageSelected.AddListener(OnLanguageSelected);
        Singleton<GameSignals>.Instance.TimerModeLandingPageClose.AddListener(OnPageClose);

        base.OnCreate();
    }

    public override void OnDestroy()
    {
        Singleton<GameSignals>.Instance.LanguageSelected.RemoveListener(OnLanguageSelected);
        Singleton<GameSignals>.Instance.TimerModeLandingPageClose.RemoveListener(OnPageClose);

        // Posted on every destroy; _isUserConnected stays false unless an external close set it.
        Singleton<GameSignals>.Instance.TimerModeLandingPageClosed.Post(_isUserConnected);
        base.OnDestroy();
    }

    private void OnPageClose(bool isUserConnected)
    {
        // Only the first close signal acts, so the first isUserConnected value is the one kept.
        if (!_closed)
        {
            _closed = true;
            _isUserConnected = isUserConnected;
            Close(null);
        }
    }

    public void DoClose()
    {
        // Ignores a close before the popup has appeared or while it is already closing, so the
        // leave signal is not sent again during a close.
        if (!ViewHandler.IsAppeared || ViewHandler.ViewIsClosing)
            return;

        Singleton<GameSignals>.Instance.TimerModeLandingPageLeave.Send();
        Close(OnClose);
    }

    public override bool OnBackKey()
    {
        DoClose();
        return true;
    }

    private void UpdateInfo()
    {
        var st = StringManager.Instance;
        var rc = Singleton<RemoteConstantsManager>.Instance;

        var desc = st.Localize("GSCPP_TXT_AWAITING_USERS_JOIN_STRID") + "\n"
            + st.Localize("GSCTM_TXT_TMGAME_USING_STRID");

        // The time value is divided by 60000, read as milliseconds; for example, 180000 gives 3
        // minutes.
        var speedInMinutes = rc.GetTimeValue(_speedAsString) / 60000;
        var speedText = st.Localize(rc.GetTimerModeHALString(_speedAsString) + "_STRID");
        speedText = speedText.Replace("[TIME_QTY]", speedInMinutes.ToString());

        var dicName = UIUtils.GetWordsListTitleLocString(_dictionaryType);

        // The speed string already has [TIME_QTY] filled before it replaces [TIMER_SPEED] in the
        // description.
        desc = desc.Replace("[TIMER_SPEED]", speedText).Replace("[DICTIONARY_NAME]", dicName);

        SetText(desc);
    }

    private void SetText(string text)
    {
        Handler.Message.text = text;
        ResetFrame();
    }

    private void OnLanguageSelected(LangID langID)
    {
        UpdateInfo();
    }
}
