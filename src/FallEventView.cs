/*
 * Hosts the fall event widget on a BaseView whose handler is a FallEventHandler. It registers
 * itself with the events manager as the "WE2016" special event listener. On OnEventEnabled it
 * creates the countdown card and task list prefabs under the handler's placeholders. The manager
 * then feeds tasks through InitializeAllTasks and StateChanged, while LC_OnUpdate runs each frame
 * to choose the handler state, task list state and timer from the event's flags. Task list buttons
 * for sharing, leaving and sounds are routed back here.
 */
using JetBrains.Annotations;
using UnityEngine;
using Network;
using Game;
using cyteria.bellevo.framework;
using System;
using Systems;

public class FallEventView : BaseView, ISpecialEventListener
{
	private FallEventTasksList _taskList;

    public override string PrefabName
    {
		get { return "Events/FallEvent/EventWidget"; }
	}

	private const string COUNTDOWN_WINDOW_PREFAB_PATH = "Prefabs/UI/Events/FallEvent/CountdownCard";
	private const string TASKLIST_WINDOW_PREFAB_PATH = "Prefabs/UI/Events/FallEvent/TaskList";
	private GameObject _countDownWindow;
	private GameObject _taskListObject;
	private FacebookPoster _facebookPoster = FacebookPoster.Create(true);
	public Action OnTasksListExpanded;

	private FallEventHandler Handler
	{
		get { return ViewHandler as FallEventHandler; }
	}
	
	private FallEventEvent FallEvent
	{
		get{ return Events_Manager.Instance.FallEvent; }
	}

	private bool _dontListenToEventsManager = false;

	public override void OnCreate()
	{
		// Starts disabled until LC_OnUpdate picks a state from the event.
		Handler.SetState(FallEventHandler.State.Disabled, false);
		Singleton<GameSignals>.Instance.LanguageSelected.AddListener(OnLanguageSelected);
		Events_Manager.Instance.SetSpecialEventListener("WE2016", this);
	}
	
	private void PrepareContent()
	{
		CreateCountDownTime();
		CreateTaskList();
	}
	
	private void CreateCountDownTime()
	{
		// The null check makes PrepareContent repeatable, so each prefab is created only once.
		if(_countDownWindow != null)
		{
			return;
		}
		
		GameObject math_mode_window_prefab = Resources.Load(COUNTDOWN_WINDOW_PREFAB_PATH) as GameObject;
        _countDownWindow = (GameObject)GameObject.Instantiate(math_mode_window_prefab);
        StringManager.Instance.LoadGameObjectStrings(_countDownWindow);
        // Passing false keeps the prefab's local layout under the placeholder.
        _countDownWindow.transform.SetParent(Handler.CountDownPlaceHolder.transform, false);
	}
	
	private void CreateTaskList()
	{
		if(_taskListObject != null)
		{
			return;
		}
		
		GameObject math_mode_window_prefab = Resources.Load(TASKLIST_WINDOW_PREFAB_PATH) as GameObject;
        _taskListObject = (GameObject)GameObject.Instantiate(math_mode_window_prefab);
        _taskListObject.transform.SetParent(Handler.TasksListPlaceholder.transform, false);
		StringManager.Instance.LoadGameObjectStrings(_taskListObject);

        _taskList = _taskListObject.GetComponent<FallEventTasksList>();
		// Starts disabled; LC_OnUpdate sets the real state later.
		_taskList.SetState(FallEventTasksList.State.Disabled);
		_taskList.OnSharePressed = OnSharePressed;
		_taskList.OnJoinPressed = null;
		_taskList.OnPlaySoundAction = Handler.PlaySound;
		_taskList.OnLeaveEventPressed = OnLeaveEventPressed;
		// Copies whatever delegate OnTasksListExpanded holds now, so assigning that field later
		// does not reach the task list.
		_taskList.OnExpanded = OnTasksListExpanded;

		// The event name must be set before SetLeaveEventButtonText, which builds its save key
		// from it.
		_taskList.SetEventName(Events_Manager.Instance.FallEvent.EventName);
        _taskList.SetEventTierImage(FallEvent.TierLevel, FallEvent.AllTiersFullyCompleted);
		_taskList.SetLeaveEventButtonText();
	}

	private void OnLeaveEventPressed()
	{
		RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_XMAS_OPTOUT);

		// When the event options flag is set, a non-tiered event shows the replay prompt instead
		// of the leave dialog.
		if (SaveManager.Instance.GetBool(Events_Manager.Instance.FallEvent.EventName + "_TaskListEventOptions")
			&& !Events_Manager.Instance.FallEvent.IsTieredEvent)
		{
			Events_Manager.Instance.ShowReplayEventPrompt();
			return;
		}

		string captionText = StringManager.Instance.Localize("EVENT_LEAVE_EVENT_TITLE_STRID");
		string contentText;
		// The body text depends on whether all tasks are done and whether the event is tiered.
		if(!Events_Manager.Instance.FallEvent.AllTasksCompleted)
		{
			if (!FallEvent.IsTieredEvent)
			{
				contentText = StringManager.Instance.Localize("EVENT_LEAVE_WARNING_DIALOG_STRID");
			}
			else
			{
				contentText = StringManager.Instance.Localize("EVENT_LEAVE_WARNING_REPEAT_DLG_TIER_STRID");
			}
		}
		else
		{
			// All task are completed
			if (!FallEvent.IsTieredEvent)
			{
				contentText = StringManager.Instance.Localize("EVENT_LEAVE_WARNING_REPEAT_DLG_STRID");
			}
			else
			{
				contentText = StringManager.Instance.Localize("EVENT_LEAVE_TIER_COMPLETE_STRID");
			}
		}
		
		string buttonYesText = StringManager.Instance.Localize("EVENT_LEAVE_BUTTON_STRID");
		string buttonNoText = StringManager.Instance.Localize("EVENT_LEAVE_CANCEL_STRID");
		PopupDlgView view = PopupDlgView.CreateYesNo(captionText, contentText, buttonYesText, buttonNoText, true, true);
		view.OnYes = () => 
		{
			RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_XMAS_OPTOUT_CHOICE, "Leave");
			// Progress telemetry is sent before ResetProgress runs.
			RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_XMAS_OPTOUT_TIER, FallEvent.GetProgressTelemetry());
			Events_Manager.Instance.FallEvent.SetPlayerOptedOut(true);
			Events_Manager.Instance.FallEvent.ResetProgress(false, true);
		};
        view.OnNo = () =>
        {
            RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_XMAS_OPTOUT_CHOICE, "Continue Event");
        };
        view.OnMisclick = () =>
		{
			RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_XMAS_OPTOUT_CHOICE, "Continue Event");
		};
	}

	public override void OnDestroy()
	{
		_facebookPoster.Stop();
		Singleton<GameSignals>.Instance.LanguageSelected.RemoveListener(OnLanguageSelected);
		
		// The manager may already be gone during teardown, in which case unregistering is skipped.
		if(Events_Manager.Instance != null)
		{
			Events_Manager.Instance.SetSpecialEventListener("WE2016", null);
		}
		
		base.OnDestroy();
	}

	private void OnSharePressed()
	{
		if (!NetworkState.IsConnectedToNetwork())
		{
			Singleton<NetworkErrorsSignals>.Instance.NoNetworkUI.Post();
			return;
		}

		// The link is read when the button is pressed and captured for the post callback.
		string shareLink = FallEvent.ShareLink;
		FacebookPoster.PreparePostDelegate preparePostDelegate = delegate
		{
			return FacebookWallPostHelper.GetMotherDayChallengePostInfo(shareLink);
		};

		_facebookPoster.TryPost(preparePostDelegate, OnPostIsShared);
    }

    private void OnPostIsShared(bool isSuccess)
    {
		// The share is tracked whether or not the post succeeded.
		RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_MDE_COMPLETION_SHARE_INFO);
    }

	public void InitializeAllTasks(SpecialEvent_Task[] tasks)
	{
		// Tasks sent before OnEventEnabled builds the list are ignored.
		if (_taskList == null)
			return;

		// Clearing first reuses the widget pool from its start, filled in task array order.
		_taskList.ClearQuests();
		for (int i = 0; i < tasks.Length; ++i)
		{
			SpecialEvent_Task task = tasks[i];
			_taskList.AddQuestWithInfo(task.ID, task.CurrentProgress, task.MaxProgress);
		}
		_taskList.SetEventTierImage(FallEvent.TierLevel, FallEvent.AllTiersFullyCompleted);
	}

	public void StateChanged(SpecialEvent_Task task)
	{
		if (_taskList == null)
			return;

	    _taskList.UpdateTaskState(task.ID, task.CurrentProgress, task.MaxProgress);
	}

	public void OnEventEnabled()
	{
		PrepareContent();
	}

	public override void LC_OnUpdate(float dt)
	{
		if (_dontListenToEventsManager || _taskList == null || FallEvent == null)
		{
			return;
		}

		// Planned events, and running events the user has not joined, show the countdown.
		if (FallEvent.IsEventPlanned || (FallEvent.IsEventRunning && !FallEvent.DoesUserJoin()))
		{
			Handler.SetState(FallEventHandler.State.CountDownTimer, false);
		}
		else if (FallEvent.IsEventGoing)
		{
			// Opted-out players have the banner hidden even while the event is going.
			bool isOptedOut = SaveManager.Instance.GetBool(FallEvent.EventName + "_OptedOut");
			if (isOptedOut)
			{
				HideEventBanner();
				return;
			}

			Handler.SetState(FallEventHandler.State.InProcess, false);
			if (FallEvent.IsTieredEvent)
			{
				// Tiered events keep the timer until every tier is fully completed, and their list
				// state follows whether all tasks are done. Non-tiered events stop the timer once
				// all tasks are done.
				_taskList.SetRemainingTime(FallEvent.AllTiersFullyCompleted ? 0L : FallEvent.MinutesTillEnd*60L);
				_taskList.SetState(FallEvent.AllTasksCompleted ? FallEventTasksList.State.Completed : FallEventTasksList.State.Active);
			}
			else
			{
				if (FallEvent.AllTasksCompleted)
				{
					_taskList.SetState(FallEventTasksList.State.Completed);
					_taskList.SetRemainingTime(0);
				}
				else
				{
					_taskList.SetState(FallEventTasksList.State.Active);
					_taskList.SetRemainingTime(FallEvent.MinutesTillEnd*60L);
				}
			}
		}
		else
		{
			HideEventBanner();
		}
	}

	private void HideEventBanner()
	{
		// Nothing is hidden while the end date is still the default DateTime.
		if (FallEvent.GetEndDate() == default(DateTime))
		{
			return;
		}

		Handler.SetState(FallEventHandler.State.Disabled, false);
		_taskList.SetState(FallEventTasksList.State.Disabled);
		_taskList.SetRemainingTime(0);
	}

	private void OnLanguageSelected(LangID langId)
	{
		if (_taskList != null)
		{
			// Strings are reloaded on the task list object first, then the quest widgets and the
			// leave text are refreshed.
			StringManager.Instance.LoadGameObjectStrings(_taskList.gameObject);
			_taskList.UpdateLocalization();
			_taskList.SetLeaveEventButtonText();
		}
	}
}
