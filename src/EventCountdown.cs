using System;
using System.Collections;
using System.Collections.Generic;
using cyteria.bellevo.framework;
using UnityEngine;
using Game;
using UnityEngine.UI;

public class EventCountdown : MonoBehaviour
{
  [SerializeField]
  Text _countdownText;

  [SerializeField]
  string _endStringId = "EVENT_EVENTDURATION_TIMERENDED_STRID";
	string _endString = string.Empty;

	[SerializeField]
  string _patternDaysId = "EVENT_TXT_CNTDWN_TMPATTERNDAY_STRID";
	string _patternDays = string.Empty;

  [SerializeField]
  string _patternHoursId = "EVENT_TXT_CNTDWN_TMPATTERNHRS_STRID";
	string _patternHours = string.Empty;

  [SerializeField]
  string _patternMinutesId = "EVENT_TXT_CNTDWN_TMPATTERNMIN_STRID";
	string _patternMinutes = string.Empty;

  /// <summary>
  /// Time gathered since the last tick; Update takes out _frequency each time so no delta is lost.
  /// </summary>
  float _time;

  [SerializeField]
  float _frequency = 1.0f;

  const string DAYS_PATTERN = "[#_DAYS]";
  const string HOURS_PATTERN = "[#_HOURS]";
  const string MINUTES_PATTERN = "[#_MINUTES]";

  const int MINUTES_IN_HOUR = 60;
  const int MINUTES_IN_DAY = 1440;

  /// <summary>
  /// Fed to UpdateTimer in seconds; a negative value means the event ended.
  /// </summary>
  float _remainingTime;
  /// <summary>
  /// Stored in the unit GetTimeRemainingString expects, which is minutes.
  /// </summary>
  int _minutesLeft;
  bool _stopped = false;
	IEnumerator eventCompleteCoroutine;

  void Awake()
  {
    // Patterns are loaded in Awake so the text is ready before the first UpdateTimer in Start.
    UpdateTimePatterns();
  }

  void Start()
  {
    Singleton<GameSignals>.Instance.LanguageSelected.AddListener(OnLanguageSelected);
    UpdateTimer();
  }

	public void OnDestroy()
	{

		Singleton<GameSignals>.Instance.LanguageSelected.RemoveListener(OnLanguageSelected);

		if (eventCompleteCoroutine != null)
		{
      UnityEngine.Debug.LogError("cleaning up coroutine");
			StopCoroutine(eventCompleteCoroutine);
			eventCompleteCoroutine = null;
		}
	}

  public void StartTimer(float durationInSeconds)
  {
    _remainingTime = durationInSeconds;
    _stopped = false;
    UpdateTimer();
  }

  public void StopTimer()
  {
    if (_stopped)
      return;

    // A negative time makes the next UpdateTimer take the end-of-event path.
    _remainingTime = -1;
    // _stopped is still false here, so this text comes from the old pattern; UpdateTimer then
    // flags the stop and draws the end text.
    SetCountdownText(GetTimeRemainingString());
    UpdateTimer();
  }

  void UpdateTimer()
  {
		if (_stopped)
		{
      return;     
		}


		// Only reached once per stop, because _stopped is set right away; later calls return at
		// the top until something clears it.
		if (_remainingTime < 0)
		{
			//stop timer if the event has ended
			_stopped = true;

			FallEventEvent fallEvent = Singleton<Game.Events_Manager>.Instance.FallEvent;

			DateTime endServerDate = fallEvent.GetEndDate();
			int remainingMinutes = fallEvent.GetRemainingRollingEventDuration();

			if (fallEvent.IsTieredEvent == false)
			{
				HandleNonTieredEOE(endServerDate, fallEvent);
			}
			else
			{
				// Tiered events only act once the rolling duration has run out.
				if (remainingMinutes <= 0)
				{
					DateTime now = Singleton<RealTime_Manager>.Instance.ServerTime; // current date

					// Before the end date, unfinished players are reset; after it, the completion
					// display runs.
					if (now <= endServerDate)
					{
						if (fallEvent.AllTiersFullyCompleted == false)
						{
							// the rolling event has expired, so the player can't complete a full phase, show popup and reset taskGroup
							HandleRollingDurationExpiredWithEnrollmentTimeLeft(fallEvent);
						}
					}
					else
					{
						if (fallEvent.AllTiersFullyCompleted == false)
						{
							RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_XMAS_TASKS_PROGRESS, fallEvent.GetProgressTelemetry());
						}
						fallEvent.TryTriggerEventCompletionDisplay();
					}
				}

				// Also checked when the rolling time has not run out, so finishing every tier
				// early still triggers the display.
				if (fallEvent.AllTiersFullyCompleted && fallEvent.NeedToTriggerEventCompletionDisplay())
				{
					fallEvent.TryTriggerEventCompletionDisplay();
				}
			}
		}

    // set amount of minutes
    int minutesLeft = (int)_remainingTime / MINUTES_IN_HOUR;

    // update only when minutes are changed, or once when the stop was just flagged
		if (_minutesLeft != minutesLeft || _stopped)
		{
		  _minutesLeft = minutesLeft;
		  SetCountdownText(GetTimeRemainingString());
		}
  }

  private void HandleRollingDurationExpiredWithEnrollmentTimeLeft(FallEventEvent fallEvent)
  {
    // the rolling event has expired, so the player can't complete a full phase, show popup and reset taskGroup
    RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_XMAS_TASKS_PROGRESS, fallEvent.GetProgressTelemetry());

    StringManager stringManager = StringManager.Instance;
    String title = stringManager.Localize("EVENT_ROLLING_TIME_EXPIRED_STRID");
    String message = stringManager.Localize("EVENT_ROLLING_TRY_AGAIN_STRID");
    String ok = stringManager.Localize("DIAG_GOTIT_STRID");
    var popup = PopupDlgView.Create(title, message, ok);
    // Any way of closing the popup opts the player out, resets progress and restarts the timer.
    popup.OnClose = popup.OnMisclick = popup.OnBackKeyPressed = () =>
    {
      fallEvent.SetPlayerOptedOut(true);
      fallEvent.ResetProgress(false, true);
      //NEED to restart the timer since we stopped it after the player opted out
      _stopped = false;
    };
  }

	private void HandleNonTieredEOE(DateTime endServerDate,FallEventEvent fallEvent)
	{
		// The end date is compared with server time rather than the device clock.
		if (Singleton<RealTime_Manager>.Instance.ServerTime < endServerDate) // if current date has not reached event end date
		{
			if (fallEvent.AllTasksCompleted == false)
			{
				HandleRollingDurationExpiredWithEnrollmentTimeLeft(fallEvent);
			}
			else
			{
				//if the user has all the tasks completed, we need to start a time to show the event end dialog near the end date.
				SetCoroutineToShowEventEndedPopupOnEndOfEnrollment(fallEvent);
			}
		}
		else
		{
			if (fallEvent.AllTasksCompleted == false)
			{
				// the rolling event has expired, so the player can't complete a full phase
				RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_XMAS_TASKS_PROGRESS, fallEvent.GetProgressTelemetry());
			}
			fallEvent.TryTriggerEventCompletionDisplay();

		}
	}

	private void SetCoroutineToShowEventEndedPopupOnEndOfEnrollment(FallEventEvent fallEvent)
	{
		// Minutes to seconds, e.g. 90 minutes gives 5400 s; the wait uses scaled game time.
		float numSeconds = (float)(fallEvent.GetRemainingEventMinutes() * 60);

		// Any earlier delay is stopped first so only one end-of-event popup can be scheduled.
		if (eventCompleteCoroutine != null)
		{
			StopCoroutine(eventCompleteCoroutine);
			eventCompleteCoroutine = null;
		}

		eventCompleteCoroutine = DelayTillEventEnd(numSeconds, fallEvent);
		StartCoroutine(eventCompleteCoroutine);
	}

	private IEnumerator DelayTillEventEnd(float secondsToWait, FallEventEvent fallEvent)
	{
		yield return new WaitForSeconds(secondsToWait);
		fallEvent.TryTriggerEventCompletionDisplay();
	}

	private string GetTimeRemainingString()
  {
    string timeLeftString = string.Empty;

    if(_stopped)
    {
	    timeLeftString = _endString;
    }
    else if (_minutesLeft < MINUTES_IN_HOUR)
    {
			timeLeftString = _patternMinutes.Replace(
				MINUTES_PATTERN, _minutesLeft.ToString());
    }
    else if (_minutesLeft < MINUTES_IN_DAY)
    {
			//NOTE: floor downs minutes -> 4.02 -> 4 or 4.79 -> 4
			timeLeftString = _patternHours.Replace(
				HOURS_PATTERN, Math.Floor((double)(_minutesLeft / 60f)).ToString());
			        
    }
    else
    {
			//NOTE: floor downs minutes -> 4.02 -> 4 or 4.79 -> 4
			timeLeftString = _patternDays.Replace(
				DAYS_PATTERN, Math.Floor((double)(_minutesLeft / 1440f)).ToString());
    }

    return timeLeftString;
  }

  void OnLanguageSelected(LangID langId)
  {
    UpdateTimePatterns();
    // Redraws right away so a language change does not wait for the next minute change.
    SetCountdownText(GetTimeRemainingString());
  }

  void UpdateTimePatterns()
  {
    var stringManager = StringManager.Instance;
    _endString = stringManager.Localize(_endStringId);
    _patternDays = stringManager.Localize(_patternDaysId);
    _patternHours = stringManager.Localize(_patternHoursId);
    _patternMinutes = stringManager.Localize(_patternMinutesId);
  }

  void Update()
  {
    if (!_stopped)
    {
      _time += Time.deltaTime;
      // A loop instead of an if, so a long frame catches up on every missed tick.
      while (_time >= _frequency)
      {
        _time -= _frequency;
        UpdateTimer();
      }
    }
  }

  void SetCountdownText(string text)
  {
    _countdownText.text = text;
  }
}
