/*
 * Shows a match's remaining time as minutes and seconds and colours it by urgency. UpdateValues
 * runs on Start, whenever a different match is attached and on each external UpdateTimer call; at
 * 20.5 s or less each run toggles between two alert states, so the blink rate follows how often
 * UpdateTimer is called. At zero it can also request a reload of the player's online matches, no
 * more than once per second of real time.
 */
using System;
using Game;
using cyteria.bellevo.framework;
using UnityEngine;
using UnityEngine.UI;

public class TimerAreaScript : MonoBehaviour
{
	public ColorBranded NormalTextColor;
	public ColorBranded BlinkTextColor;
	public ColorBranded AlertTextColor;

	public Text TimerText;

	private const int _startBlinkFromMs = 20500;

	private State _state;

    private OnlineMatch _attachedMatch;
    public OnlineMatch AttachedMatch
    {
        get { return _attachedMatch; }
        set
        {
            if (_attachedMatch != value)
            {
                _attachedMatch = value;
                UpdateValues();
            }
        }
    }

    private float _syncTimer;

    void Start()
    {
        UpdateValues();
    }

    public void UpdateTimer()
    {
        UpdateValues();
    }

    private void SetTimerText(TimeSpan remainingTime, State state)
    {
        // Minutes and Seconds are span components, not totals, so whole hours do not appear.
        // AlertYellow falls to the default colour, so blinking alternates the blink and normal
        // colours.
        TimerText.text = string.Format("{0:D2}:{1:D2}", remainingTime.Minutes, remainingTime.Seconds);
        switch (state)
        {
            case State.AlertWhite:
                TimerText.color = BlinkTextColor.Color;
                break;
            case State.ConstAlert:
                TimerText.color = AlertTextColor.Color;
                break;
            default:
                TimerText.color = NormalTextColor.Color;
                break;
        }
    }

    int GetRemainingTimeMs()
    {
        if (_attachedMatch != null)
        {
            // An inactive match shows its full configured duration; with no match the result is 0,
            // which selects ConstAlert.
            return _attachedMatch.IsActive ? _attachedMatch.GetTimeRemaining() : _attachedMatch.TimerModeMatchDuration;
        }
        return 0;
    }

    void UpdateValues()
    {
        int remainingMs = GetRemainingTimeMs();
        TimeSpan remainingTimeSpan = TimeSpan.FromMilliseconds(Math.Max(0, remainingMs));
        
        if (remainingMs <= _startBlinkFromMs)
        { 
            // Example: at 20000 ms a Normal state becomes AlertWhite, the next run AlertYellow,
            // then AlertWhite again; zero or negative time holds ConstAlert.
            _state = remainingMs > 0 ?
                (_state == State.AlertWhite ? State.AlertYellow : State.AlertWhite) :
                State.ConstAlert;
        }
        else
        {
            _state = State.Normal;
        }
        var matchProperties = _attachedMatch != null ? _attachedMatch.Properties as OnlineMatchProperties : null;
        // The reload is requested only once time has run out in a match of speed2d or faster that
        // is not this player's turn and offers no nudge or forced forfeit; _syncTimer starts at 0.
        if (remainingTimeSpan.TotalMilliseconds <= 0.0 
            && matchProperties != null
            && (int)matchProperties.Speed >= (int)MatchSpeed.speed2d
            && !_attachedMatch.IsNudgeAvailable
            && !_attachedMatch.IsNudgeForceForfeitAvailable
            && !_attachedMatch.IsMyTurn
            && (Time.realtimeSinceStartup - _syncTimer) > 1f)
        {
            MatchSessionManager.Instance.ReLoadMyOnlineMatches(false);
            _syncTimer = Time.realtimeSinceStartup;
        }

        SetTimerText(remainingTimeSpan, _state);
    }

    private enum State
    {
        Normal,
        AlertYellow,
        AlertWhite,
        ConstAlert
    }

   
}
