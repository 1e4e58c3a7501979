/*
 * Shows a countdown card for the fall event. Before the event starts it fills separate day, hour
 * and minute labels with the minutes until start. Once the event is going it hides the timer area,
 * shows the join button area and writes one localized line for the time left. Update polls the
 * event every frame and only redraws when the minute count differs from the value cached in
 * _minutesLeft. Pattern strings are loaded in Start and reloaded when the language changes, and
 * CloseDownEvent deactivates the card.
 */
using UnityEngine;
using UnityEngine.UI;
using Game;
using cyteria.bellevo.framework;

public class FallEventSegmentedCountdown : MonoBehaviour
{
	[SerializeField]
	private Text _daysRemainingLabel;

	[SerializeField]
	private Text _hoursRemainingLabel;

	[SerializeField]
	private Text _minutesRemainingLabel;
	
	[SerializeField]
	private Text _endEventTimerText;
	
	[SerializeField]
	private GameObject _timerArea;
	
	[SerializeField]
	private GameObject _joinButtonArea;

	private const int START_EVENT_TIMER = 0;
	private const int END_EVENT_TIMER = 1;
	private const int MINUTES_IN_HOUR = 60;
	private const int MINUTES_IN_DAY = 1440;
    private string _timerDayPattern;
    private string _timerHrsPattern;
    private string _timerMinPattern;
	private int _minutesLeft;
	private bool _isEventStarted;

	private FallEventEvent FallEvent
	{
		get{ return Events_Manager.Instance.FallEvent; }
	}

	public void Start()
	{
		// Listeners added here are removed in OnDestroy, so the signals stop calling into the card
		// once it is destroyed.
		Singleton<GameSignals>.Instance.LanguageSelected.AddListener(OnLanguageSelected);
		Singleton<GameSignals>.Instance.CloseDownEvent.AddListener(HideSelf);
        UpdateTimerPatterns();
    }

	public void OnDestroy()
	{
		Singleton<GameSignals>.Instance.LanguageSelected.RemoveListener(OnLanguageSelected);
		Singleton<GameSignals>.Instance.CloseDownEvent.RemoveListener(HideSelf);
    }
    
	private void HideSelf()
	{
		gameObject.SetActive(false);
	}

	private void UpdateCountdownTimer()
	{
        // Shifting the cached count makes it differ from the next polled value, so the following
        // Update redraws with the freshly loaded patterns.
        _minutesLeft += 10;
    }

	public void Update()
	{
		bool isProcessing = FallEvent.IsEventGoing;
		int nextCounter = isProcessing ?
			(int) FallEvent.GetRemainingEventMinutes() :
			FallEvent.MinutesTillStart;

        // Redraws only when the count changes. For example, 1500 minutes gives days 1 with 60 left
        // over, so hours 1 and minutes 0, shown as "1", "01" and "00".
        if (_minutesLeft != nextCounter)
		{
			_minutesLeft = nextCounter;
			UpdateCard(isProcessing);
				
			int minutesLeft = _minutesLeft;
			int days = minutesLeft / MINUTES_IN_DAY;
			minutesLeft -= days * MINUTES_IN_DAY;
			int hours = minutesLeft / MINUTES_IN_HOUR;
			minutesLeft -= hours * MINUTES_IN_HOUR;

			if (!isProcessing)
			{
                _daysRemainingLabel.text = days.ToString();
				_hoursRemainingLabel.text = hours.ToString("D2");
				_minutesRemainingLabel.text = minutesLeft.ToString("D2");
			}
			else
			{
				// Re-reads the remaining minutes and shows only the largest nonzero unit: 1500
				// gives the day pattern with "1", 90 gives the hour pattern with "1", and 45 gives
				// the minute pattern with "45".
				minutesLeft = (int) FallEvent.GetRemainingEventMinutes();
				days = minutesLeft / MINUTES_IN_DAY;
				minutesLeft -= days * MINUTES_IN_DAY;
				hours = minutesLeft / MINUTES_IN_HOUR;
				minutesLeft -= hours * MINUTES_IN_HOUR;
				
				if (days > 0)
				{
					_endEventTimerText.text = _timerDayPattern.Replace("[#_DAYS]", days.ToString());
				}
				else if (hours > 0)
				{
					_endEventTimerText.text = _timerHrsPattern.Replace("[#_HOURS]", hours.ToString());
				}
				else
				{
					_endEventTimerText.text = _timerMinPattern.Replace("[#_MINUTES]", minutesLeft.ToString());
				}
			}
		}
	}

	public void UpdateCard(bool isEventStarted)
	{
		// The areas are switched only when the flag changes. Because the flag starts false,
		// nothing switches until the event first starts.
		if (_isEventStarted == isEventStarted)
		{
			return;
		}
				
		_isEventStarted = isEventStarted;
		_timerArea.SetActive(!isEventStarted);
		_joinButtonArea.SetActive(isEventStarted);
	}

	public void OnTimerPressed()
	{
		if (!_isEventStarted)
		{
			RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_CNTDWN_XMAS_EVENTBANNER);
			
			FallEventInfoPopupView.Create();
		}
	}

	public void OnJoinPressed()
	{
        if (!Network.NetworkState.IsConnectedToMayhem())
        {
            Singleton<NetworkErrorsSignals>.Instance.NoNetworkUI.Post();
            return;
        }

        RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_OPTOUT_JOIN_BACK_XMAS);
        
        // The opt-out flag is cleared and the saved rolling start is reset to 0 before
        // EventStarted runs.
        FallEvent.SetPlayerOptedOut(false);
        Systems.SaveManager.Instance.SetLong(FallEvent.EventName + "_RollingStart", 0, false);
        FallEvent.EventStarted();
	}

	private void OnLanguageSelected(LangID langId)
	{
		UpdateTimerPatterns();
		UpdateCountdownTimer();
	}

    private void UpdateTimerPatterns()
    {
        _timerDayPattern = StringManager.Instance.Localize("MD_2016_TXT_CNTDWN_TMPATTERNDAY_STRID");
        _timerHrsPattern = StringManager.Instance.Localize("MD_2016_TXT_CNTDWN_TMPATTERNHRS_STRID");
        _timerMinPattern = StringManager.Instance.Localize("MD_2016_TXT_CNTDWN_TMPATTERNMIN_STRID");
    }
}
