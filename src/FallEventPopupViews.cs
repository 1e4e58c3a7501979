using System;
using cyteria.bellevo.framework;
using Game;

/// <summary>
/// Welcome popup of the winter event; with showHowToPlay the event guide opens once it is closed.
/// </summary>
public class FallEventIntroPopupView : PopupView
{
	private bool _showHowToPlay;

	public override string PrefabName { get { return "Events/FallEventIntroPopup"; } }

	public static FallEventIntroPopupView Create(bool showHowToPlay)
	{
		FallEventIntroPopupView popup = ShowPopup<FallEventIntroPopupView>();
		popup._showHowToPlay = showHowToPlay;
		return popup;
	}

	public override void OnDestroy()
	{
		base.OnDestroy();

		if (_showHowToPlay)
		{
			ShowPopup<HowToPlayEventView>();
		}
	}
}

/// <summary>
/// Tells that an event task is completed; onClosed runs when the popup goes away.
/// </summary>
public class FallEventChallengeCompletePopupView : PopupView
{
	private Action _onClosed;

	public int TaskId { get; private set; }

	public int MaxProgress { get; private set; }

	public override string PrefabName { get { return "Events/FallEventChallengeCompletePopup"; } }

	public static FallEventChallengeCompletePopupView Create(int taskId, int maxProgress, Action onClosed)
	{
		FallEventChallengeCompletePopupView popup = ShowPopup<FallEventChallengeCompletePopupView>();
		popup.TaskId = taskId;
		popup.MaxProgress = maxProgress;
		popup._onClosed = onClosed;
		return popup;
	}

	public override void OnDestroy()
	{
		base.OnDestroy();

		if (_onClosed != null)
		{
			_onClosed();
		}
	}
}

/// <summary>
/// Congratulates on completing every task of the event (or of its current tier).
/// </summary>
public class FallEventCongratsPopupView : PopupView
{
	private Action _onClosed;

	public SpecialEvent_Task[] Tasks { get; private set; }

	public override string PrefabName { get { return "Events/FallEventCongratsPopup"; } }

	public static FallEventCongratsPopupView Create(SpecialEvent_Task[] tasks, Action onClosed)
	{
		FallEventCongratsPopupView popup = ShowPopup<FallEventCongratsPopupView>();
		popup.Tasks = tasks;
		popup._onClosed = onClosed;
		return popup;
	}

	public override void OnDestroy()
	{
		base.OnDestroy();

		if (_onClosed != null)
		{
			_onClosed();
		}
	}
}

/// <summary>
/// Tells that the event is over.
/// </summary>
public class EventDurationEndedView : PopupView
{
	public override string PrefabName { get { return "Events/EventDurationEnded"; } }

	public static EventDurationEndedView Create()
	{
		return ShowPopup<EventDurationEndedView>();
	}
}
