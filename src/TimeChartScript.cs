/*
 * Drives the countdown clock beside an online match: its text, a Timerbar and the nudge or forfeit
 * icons. Setting AttachedMatch computes the total match time and an absolute UTC finish time.
 * UpdateValues, run from Start and UpdateTimeChart, derives the remaining time from that finish
 * time, clamps it at zero and picks a State that sets colors, blinking and icon visibility.
 * UISignals listeners, added in Awake and removed in OnDestroy, replace or reapply the attached
 * match when it changes.
 */
using Engine;
using Game;
using Network;
using UnityEngine;
using Widgets;
using cyteria.bellevo.framework;
using RemoteConstants;
using System;
using UnityEngine.UI;

/// <summary>
/// This script determines the appearance and behavior of the
/// clock graphic beside each game in progress
/// </summary>
public class TimeChartScript : MonoBehaviour
{
    static readonly Color _normalTextColor = new Color(51.0f / 255, 46.0f / 255, 64.0f / 255, 1);
    static readonly Color _alertTextColor = new Color(252.0f / 255, 31.0f / 255, 2.0f / 255, 1);
    /// <summary>
    /// When the remaining fraction of match time falls to this value or below, the clock is treated
    /// as expired and held in ConstAlert.
    /// </summary>
    const float _epsillon = 0.0005f;
    /// <summary>
    /// With this many seconds or fewer left, each update alternates AlertRed and AlertGreen so the
    /// clock blinks.
    /// </summary>
    const float _startBlinkFromSec = 20.5f;
    int _matchTime;
    State _state;
    OnlineMatch _attachedMatch;
    LocalizableText _timerTextComponent;

    public OnlineMatch AttachedMatch
    {
        private get { return _attachedMatch; }
        set
        {
            _attachedMatch = value;
            OnAttachedMatchChanged();
        }
    }

    /// <summary>
    /// In timer mode, _matchTime is the total time in milliseconds for the match speed and
    /// _finishTime is now plus the remaining time; otherwise every widget is hidden, but only on
    /// the first such call.
    /// </summary>
    void OnAttachedMatchChanged()
    {
        if (_attachedMatch != null &&
            _attachedMatch.IsTimerMode() )
        {
            _matchTime = (int)Singleton<RemoteConstants.RemoteConstantsManager>.Instance.GetTimeValue(_attachedMatch.SpeedAsString);
            _finishTime = DateTime.UtcNow + TimeSpan.FromMilliseconds(_attachedMatch.GetTimeRemaining());
        }
        else if(!_wereInitialized)
        {
            _wereInitialized=true;
            SetObjectAvailability(FForfeitIcon, false);
            SetObjectAvailability(NudgeIcon, false);
            SetObjectAvailability(TimerText, false);
            SetObjectAvailability(TimerImage, false);
        }
    }

    private void CheckNudgeAvailability(TimeSpan remainingTimeSpan)
    {
        // Icons change only after the opponent's time has run out and the match is not awaiting
        // the user; if neither nudge nor forced forfeit is available, _state keeps its last value.
        if (_attachedMatch.IsTimerModeMatchAwaitingUser || _attachedMatch.IsMyTurn ||
            remainingTimeSpan.TotalMilliseconds > 0)
        {
            return;
        }

        if (_attachedMatch.IsNudgeAvailable)
        {
            _state = State.Nudge;
        }
        else if (_attachedMatch.IsNudgeForceForfeitAvailable)
        {
            _state = State.FForfeit;
        }

        SetObjectAvailability(FForfeitIcon, _state == State.FForfeit);
        SetObjectAvailability(NudgeIcon, _state == State.Nudge);
        // The timer stays visible only for states declared before Nudge, so the enum order
        // matters.
        SetObjectAvailability(TimerText, _attachedMatch.IsTimerMode() && _state < State.Nudge);
        SetObjectAvailability(TimerImage, _attachedMatch.IsTimerMode() && _state < State.Nudge);
    }

    public Transform TimerText;
    public Transform TimerImage;
    public Timerbar Timerbar;
    public Transform NudgeIcon;
    public Transform FForfeitIcon;
    bool _wereInitialized;
    /// <summary>
    /// Real time of the last reload request, limiting reloads to one per second.
    /// </summary>
    float _syncTimer;
    DateTime _finishTime = DateTime.UtcNow;

    void Awake()
    {
        Singleton<UISignals>.Instance.UpdateMainMenuTimer.AddListener(OnUpdateMainMenuTimer);
        Singleton<UISignals>.Instance.UpdateNudgeStatus.AddListener(OnUpdateNudgeStatus);
    }

    void Start()
    {
        _timerTextComponent = TimerText.GetComponent<LocalizableText>();
        UpdateValues();
    }

    void OnDestroy()
    {
        Singleton<UISignals>.Instance.UpdateMainMenuTimer.RemoveListener(OnUpdateMainMenuTimer);
        Singleton<UISignals>.Instance.UpdateNudgeStatus.RemoveListener(OnUpdateNudgeStatus);
    }

    void UpdateValues()
    {
        if (_attachedMatch == null || !gameObject.activeSelf)
        {
            return;
        }

        // While the match awaits the user, the full match time is shown and the finish time is
        // re-anchored on every update, so the countdown starts only after that.
        TimeSpan remainingTimeSpan = TimeSpan.FromMilliseconds(_matchTime);
        if (!_attachedMatch.IsTimerModeMatchAwaitingUser)
        {
            remainingTimeSpan = _finishTime - DateTime.UtcNow;
        }
        else
        {
            _finishTime = DateTime.UtcNow + TimeSpan.FromMilliseconds(_attachedMatch.GetTimeRemaining());
        }
        
        if (remainingTimeSpan.TotalMilliseconds < 0)
        {
            remainingTimeSpan = TimeSpan.FromMilliseconds(0);
            // For speeds at or above Rapid (compared as integers), an expired opponent turn with
            // no nudge option yet triggers a reload of my online matches, at most once per second.
            if ((int)(_attachedMatch.Properties as OnlineMatchProperties).Speed >= (int)MatchSpeed.Rapid && 
                !_attachedMatch.IsNudgeAvailable &&
                !_attachedMatch.IsNudgeForceForfeitAvailable &&
                !_attachedMatch.IsMyTurn &&
                Time.realtimeSinceStartup - _syncTimer > 1.0f)
            {
                Singleton<MatchSessionManager>.Instance.ReLoadMyOnlineMatches(false);
                _syncTimer = Time.realtimeSinceStartup;
            }
        }

        CheckNudgeAvailability(remainingTimeSpan);

        if (_attachedMatch.IsTimerMode())
        {
            UpdateText(remainingTimeSpan);
            UpdateTimerImage(remainingTimeSpan);
        }
    }

    public void UpdateTimeChart()
    {
        UpdateValues();
    }

    void SetObjectAvailability(Transform transformToChange, bool available)
    {
        if (transformToChange != null)
        {
            transformToChange.SetGameObjectActive(available);
        }
    }

    void UpdateTimerImage(TimeSpan remainingTimeSpan)
    {
        // Used fraction of match time: e.g. 15000 of 60000 ms left gives |1 - 0.25| = 0.75; at
        // zero left it is 1, which trips the ConstAlert check below.
        float progress = Math.Abs(1f - (float)(remainingTimeSpan.TotalMilliseconds / _matchTime));

        _state = remainingTimeSpan.TotalSeconds <= _startBlinkFromSec
            ? (_state == State.AlertRed ? State.AlertGreen : State.AlertRed) : State.Normal;

        _state = 1f - progress <= _epsillon ? State.ConstAlert : _state;

        if (Timerbar != null)
        {
            Timerbar.Alert = _state == State.AlertRed || _state == State.ConstAlert;

            Timerbar.Progress = progress;
        }
    }

    void UpdateText(TimeSpan remainingTime)
    {
        // Uses only the Minutes and Seconds components, so 125 seconds reads 02:05 and hours are
        // not shown.
        _timerTextComponent.text = string.Format("{0:D2}:{1:D2}", remainingTime.Minutes, remainingTime.Seconds);

        _timerTextComponent.color = _state == State.AlertRed || _state == State.ConstAlert
            ? _alertTextColor : _normalTextColor;
    }
    
    void OnUpdateMainMenuTimer(OnlineMatch match)
    {
        if (AttachedMatch != null && AttachedMatch.MatchID == match.MatchID)
        {
            AttachedMatch = match;
        }
    }

    void OnUpdateNudgeStatus(MayhemMatch match)
    {
        if (AttachedMatch != null && AttachedMatch.MatchID == match.MatchID)
        {
            if (AttachedMatch.MayhemMatch != match)
            {
                AttachedMatch.MayhemMatch = match;
            }
            
            OnAttachedMatchChanged();           
        }
    }

    private enum State
    {
        Normal,
        AlertGreen,
        AlertRed,
        ConstAlert,
        Nudge,
        FForfeit
    }
}
