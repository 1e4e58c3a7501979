/*
 * Drives the fall event task list panel, which has a fixed pool of QuestScript widgets assigned to
 * task ids in order, a row of four tier images, and footers whose visibility depends on a State
 * value and an expanded flag. SetState and OnExpandStateChanged both go through SetStateInternal,
 * which closes quest hints and reapplies visibility. Task progress arrives through
 * AddQuestWithInfo and UpdateTaskState and is keyed by task id in _questWidgets. Button handlers
 * forward to Action fields set by the owner, and global signals can force the tier row to all-done
 * or change the expansion. SetEventName must run before the leave text or task configs are looked
 * up, since both are keyed by the event name.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Game;
using cyteria.bellevo.framework;

public class FallEventTasksList : MonoBehaviour
{
	/// <summary>
	/// Invalid is only the starting value, so the first SetState with any other state always takes
	/// effect.
	/// </summary>
	public enum State
	{
		Invalid,
		Disabled,
		Active,
		Completed,
		Popup,
	}

	#region widget refers
	[SerializeField]
	private QuestScript[] _questScript;

	[SerializeField]
	private GameObject _taskList;

	[SerializeField]
	private GameObject _congratulationFooter;

    [SerializeField]
    private LocalizableText _congratsText;

    [SerializeField]
    private LocalizableText _sharingText;

	[SerializeField]
	private GameObject _howToPlayFooter;

	[SerializeField]
	private GameObject _footer;

	[SerializeField]
	private Button _leaveEventButton;

	[SerializeField]
	private GameObject _leaveEventTextObj;

	[SerializeField]
	private EventCountdown _timer;
	#endregion

	#region footer widgets refers
	[SerializeField]
	private GameObject _arrowUp;

	[SerializeField]
	private GameObject _arrowDown;
	
	[SerializeField]
	private GameObject _Xbutton;
	public LocalizableText LeaveEventText;
    #endregion

    public List<Image> TierImages;
	public List<Sprite> TierImageActive;
	public List<Sprite> TierImageLocked;
	public List<Sprite> TierImageDone;
	/// <summary>
	/// Index of the next free widget in _questScript; ClearQuests resets it to zero.
	/// </summary>
	private int _enabledQuestCount = 0;
	private string _eventName;
	public Action OnSharePressed;
	public Action OnJoinPressed;
	public Action OnExpanded;
	public Action<string> OnPlaySoundAction;
	public Action OnLeaveEventPressed;

	private State _state = State.Invalid;

	/// <summary>
	/// Starts expanded, and each expand change flips it.
	/// </summary>
	private bool _isListExpanded = true;
	private Dictionary<int, QuestScript> _questWidgets = new Dictionary<int, QuestScript>();
	private string _localizedString = string.Empty;

	private void Awake()
	{
		_localizedString = StringManager.Instance.Localize("MD_2016_TASK_PROGRESS_STRID");
		Singleton<GameSignals>.Instance.SetEventOptionsState.AddListener(EnableOptionsState);
		Singleton<GameSignals>.Instance.TieredEventComplete.AddListener(SetTiersComplete);
	}

	private void OnDestroy()
	{
		Singleton<GameSignals>.Instance.SetEventOptionsState.RemoveListener(EnableOptionsState);
		Singleton<GameSignals>.Instance.TieredEventComplete.RemoveListener(SetTiersComplete);
    }

    public void SetEventName(string eventName)
	{
		_eventName = eventName;
	}

	/// <summary>
	/// Needs four TierImages and four active and four done sprites, but only three locked sprites,
	/// because image i uses locked sprite i-1. Tier 3, for example, shows images 0 and 1 done,
	/// image 2 active and image 3 locked. Any tier outside 1 to 4, including the 0 forced by
	/// allTiersCompleted, marks every image done.
	/// </summary>
	public void SetEventTierImage(int tier, bool allTiersCompleted = false)
	{
		if (allTiersCompleted)
		{
			tier = 0;
		}
		
		switch (tier)
		{
			case 1:
				TierImages[0].sprite = TierImageActive[0];
				TierImages[1].sprite = TierImageLocked[0];
				TierImages[2].sprite = TierImageLocked[1];
				TierImages[3].sprite = TierImageLocked[2];
				break;
			case 2:
				TierImages[0].sprite = TierImageDone[0];
				TierImages[1].sprite = TierImageActive[1];
				TierImages[2].sprite = TierImageLocked[1];
				TierImages[3].sprite = TierImageLocked[2];
				break;
			case 3:
				TierImages[0].sprite = TierImageDone[0];
				TierImages[1].sprite = TierImageDone[1];
				TierImages[2].sprite = TierImageActive[2];
				TierImages[3].sprite = TierImageLocked[2];
				break;
			case 4:
				TierImages[0].sprite = TierImageDone[0];
				TierImages[1].sprite = TierImageDone[1];
				TierImages[2].sprite = TierImageDone[2];
				TierImages[3].sprite = TierImageActive[3];
				break;
			default:
				TierImages[0].sprite = TierImageDone[0];
				TierImages[1].sprite = TierImageDone[1];
				TierImages[2].sprite = TierImageDone[2];
				TierImages[3].sprite = TierImageDone[3];
				break;
		}
	}

    private void SetTiersComplete()
    {
        // Zero falls through to the default case, which marks all four tiers done.
        SetEventTierImage(0);
    }

	public void OnExpandStateChanged()
	{
		// Reapplies the current state while flipping the expansion, because the early return in
		// SetStateInternal is skipped when expandStateChanged is true.
		SetStateInternal(_state, true);

		if (OnExpanded != null)
		{
			OnExpanded();
		}
	}

	public void SetState(State newState)
	{
		SetStateInternal(newState, false);
	}

	private void SetStateInternal(State newState, bool expandStateChanged)
	{
		// The same state without an expand flip changes nothing, so per-frame calls with an
		// unchanged state do no work.
		if (_state == newState && !expandStateChanged)
		{
			return;
		}

		if (expandStateChanged)
		{
			_isListExpanded = !_isListExpanded;

			_arrowUp.SetActive(!_isListExpanded);
			_arrowDown.SetActive(_isListExpanded);
		}

		// Open hints are closed on every applied change, including a plain expand flip.
		CloseAllQuestPopups();

		_state = newState;
		// Invalid has no case, so switching back to it leaves every widget as it was.
		switch (_state)
		{
			case State.Disabled:
				{
					// Disabled hides the whole panel. The collapsed footer is turned off here too,
					// since it is toggled separately from the panel.
					gameObject.SetActive(false);
					_footer.SetActive(false);
					break;
				}
			case State.Active:
				{
					gameObject.SetActive(true);
					// When collapsed, the list and the how-to-play footer hide and the compact
					// footer shows instead.
					_taskList.SetActive(_isListExpanded);
					_congratulationFooter.SetActive(false);
					_howToPlayFooter.SetActive(_isListExpanded);
					_footer.SetActive(!_isListExpanded);
					break;
				}
			case State.Completed:
				{
					gameObject.SetActive(true);
					_taskList.SetActive(_isListExpanded);
					SetCongratulationFooterActiveAndText(_isListExpanded);
					_howToPlayFooter.SetActive(false);
					_footer.SetActive(!_isListExpanded);
					break;
				}
			case State.Popup:
				{
					gameObject.SetActive(true);
					// Popup always shows the list whatever the expansion, and swaps the arrows for
					// the close button.
					_taskList.SetActive(true);
					_congratulationFooter.SetActive(false);
					_howToPlayFooter.SetActive(false);
					_footer.SetActive(false);
					SetPopupVisuals();
					break;
				}
		}
	}

	private void SetPopupVisuals()
	{
		_arrowUp.SetActive(false);
		_arrowDown.SetActive(false);
		_Xbutton.SetActive(true);
		_leaveEventTextObj.SetActive(false);
	}

	private void SetCongratulationFooterActiveAndText(bool active)
	{
		_congratulationFooter.SetActive(active);

		if (!active)
			return;

        var fallEvent = Events_Manager.Instance.FallEvent;

        // Tier levels below 4 get the challenge-complete texts; level 4 and above get the
        // event-complete texts.
        if (fallEvent.TierLevel < 4)
        {
            _congratsText.stringID = "EVENT_CHALLENGE_COMPLETE_CAPTION_STRID";
            _sharingText.stringID = "EVENT_CHALLENGE_COMPLETE_THANKS_STRID";
        }
        else
        {
            _congratsText.stringID = "EVENT_EVENTCOMPLETE_STRID";
            _sharingText.stringID = "EVENT_EVENTCOMPLETE_CONGRATS_STRID";
        }
	}

	private void EnableOptionsState(int overrideExpansion, bool expanded)
	{
		// The list flips only when the override is 1 and the expansion differs; the leave text is
		// refreshed in every case.
		if (overrideExpansion == 1 && _isListExpanded != expanded)
		{
			OnExpandStateChanged();
		}

		SetLeaveEventButtonText();
	}

	public void SetLeaveEventButtonText()
	{
		// The saved flag is keyed by event name; when set, the button shows the event options
		// title, otherwise the leave title.
		LeaveEventText.text = Systems.SaveManager.Instance.GetBool(_eventName + "_TaskListEventOptions") ? StringManager.Instance.Localize("EVENT_EVENTOPTIONS_TITLE_STRID") : StringManager.Instance.Localize("EVENT_LEAVE_EVENT_TITLE_STRID");
	}

	private void CloseAllQuestPopups()
	{
		foreach (var questWidget in _questScript)
		{
			questWidget.CloseTextHint();
		}
	}

	public void ShowLeaveEventText(bool show)
	{
		_leaveEventButton.enabled = show;
		_leaveEventTextObj.SetActive(show);
	}
	
	public void SetRemainingTime(long milliseconds)
	{
		// A positive value starts the countdown; zero or a negative value stops it.
		if(milliseconds > 0)
			_timer.StartTimer(milliseconds);
		else
			_timer.StopTimer();
	}

	public void OnShare()
	{
		if (OnSharePressed != null)
		{
			OnSharePressed();
		}
	}

	public void OnJoin()
	{
		if (OnJoinPressed != null)
		{
			OnJoinPressed();
		}
	}
	
	public void OnHowToPlayPressed()
	{
      	
		var fe = Events_Manager.Instance.FallEvent;
		var tierLevel = fe.TierLevel; 
		// For tier level 2 this yields "Tier2".
		var TElevelString = "TierX".Replace("X", tierLevel.ToString());
		RiverManager.Instance.SimpleTrackingEvent( RiverManager.CustomEvents.EVT_XMAS_LOBBYSCREEN,  TElevelString );

		HowToPlayEventView.Create();
	}

	public void PlayTaskSound(string soundName)
	{
		if (OnPlaySoundAction != null)
		{
			OnPlaySoundAction(soundName);
		}
	}

	public void LeaveEventPressed()
	{
		if (OnLeaveEventPressed != null)
		{
			OnLeaveEventPressed();
		}
	}
	
	public QuestScript GetNextQuestInfo()
	{
		// Hands out pool widgets in array order and returns null once every widget is in use.
		if (_enabledQuestCount < _questScript.Length)
		{
			return _questScript[_enabledQuestCount++];
		}

		return null;
	}

	public void ClearQuests()
	{
		for (int i = 0; i < _questScript.Length; i++)
		{
			var item = _questScript[i];
			// Hides every widget and forgets the task ids, so the next AddQuestWithInfo starts
			// again from the first widget.
			item.gameObject.SetActive(false);
		}
		    
		_enabledQuestCount = 0;
		_questWidgets.Clear();
	}

	public void UpdateLocalization()
	{
		foreach (var questWidget in _questScript)
		{
			questWidget.UpdateLocalization();
		}
	}

	public void AddQuestWithInfo(int taskId, int currentCount, int totalCount)
	{
		var questWidget = GetNextQuestInfo();
		// When the pool is used up, the task gets no widget and is not recorded in _questWidgets.
		if (questWidget != null)
		{
			questWidget.SetQuestSprite(EventTasksConfig.GetTaskIcon(_eventName, taskId));
			questWidget.SetDescriptionText(EventTasksConfig.GetTaskDescription(_eventName, taskId), totalCount, taskId);

			// The tile hint button is only offered at tier level 3.
			bool showHint = Events_Manager.Instance.FallEvent.TierLevel == 3;
			if (showHint)
			{
				questWidget.SetTaskHintTileIcon(EventTasksConfig.GetTileIcon(_eventName, taskId));
				questWidget.EnableTaskHintTileButton(true);
			}
			else
			{
				questWidget.EnableTaskHintTileButton(false);
			}

			questWidget.gameObject.SetActive(true);

			UpdateTaskState(questWidget, currentCount, totalCount);

			// Stored after setup so later UpdateTaskState calls find this widget. A repeated id
			// takes a new widget and overwrites the mapping.
			_questWidgets[taskId] = questWidget;
		}
	}

	public void UpdateTaskState(int taskId, int currentCount, int totalCount)
	{
		// Unknown ids are added on demand, so updates may arrive before any initialization.
		if (!_questWidgets.ContainsKey(taskId))
		{
			AddQuestWithInfo(taskId, currentCount, totalCount);
		}
		else
		{
			QuestScript questWidget = _questWidgets[taskId];
			UpdateTaskState(questWidget, currentCount, totalCount);
		}
	}

	private void UpdateTaskState(QuestScript questWidget, int currentCount, int totalCount)
	{
		// Progress is clamped to the total, so 7 of 5 shows 5 of 5 and is marked completed.
		questWidget.SetProgress(Math.Min(currentCount, totalCount), totalCount);
		questWidget.SetQuestStatus(currentCount >= totalCount);
	}

	#region Tiers popups
	public void Tier1Clicked()
	{
		CreateTierPopup(1);
	}
	
	public void Tier2Clicked()
	{
		CreateTierPopup(2);
	}
	
	public void Tier3Clicked()
	{
		CreateTierPopup(3);
	}
	
	public void Tier4Clicked()
	{
		CreateTierPopup(4);
	}
	
	private void CreateTierPopup(int tierSelected)
	{
        var fallEvent = Events_Manager.Instance.FallEvent;
        int currenTier = fallEvent.TierLevel;
		string tierHeaderText = string.Empty;
		string tierChapterText = string.Empty;

		// Once all tiers are fully completed, every tier shows the completed header and final
		// body.
		if (fallEvent.AllTiersFullyCompleted)
		{
			tierHeaderText = StringManager.Instance.Localize("WE_2016_TXT_TIER_HEADER_STRID");
			tierChapterText = StringManager.Instance.Localize("WE_2016_TXT_TIER_BODY_COMPLETE4_STRID");
		}
		else
		{
			// With current tier 2: selecting 1 gives the complete header and body, 2 gives the
			// normal header and in-progress body, and 3 gives the normal header and next body.
			if (currenTier <= tierSelected)
			{
				tierHeaderText = StringManager.Instance.Localize("WE_2016_TXT_TIER_HEADER_STRID");
			}
			else
			{
				tierHeaderText = StringManager.Instance.Localize("WE_2016_TXT_TIER_HEADER_COMPLETE_STRID");
			}


			if(currenTier == tierSelected)
			{
				// Tier 4 in progress has its own body text.
				if(currenTier == 4)
				{
					tierChapterText = StringManager.Instance.Localize("WE_2016_TXT_TIER_BODY_INPROGRESS4_STRID");
				}
				else
				{
					tierChapterText = StringManager.Instance.Localize("WE_2016_TXT_TIER_BODY_INPROGRESS_STRID");
				}
			}
			else if(currenTier > tierSelected)
			{
				tierChapterText = StringManager.Instance.Localize("WE_2016_TXT_TIER_BODY_COMPLETE_STRID");
			}
			else
			{
				tierChapterText = StringManager.Instance.Localize("WE_2016_TXT_TIER_BODY_NEXT_STRID");
			}

		}
		EventTierDescriptionPopupView.Create(tierSelected, tierHeaderText ,tierChapterText, null);
	}

	#endregion Tiers popups
}
