using UnityEngine;
using cyteria.bellevo.framework;

/// <summary>
/// Event widget: shows the countdown card before the player joins, the task list while the event
/// runs, and nothing otherwise.
/// </summary>
public class FallEventHandler : BaseViewHandler
{
	public enum State
	{
		Disabled,
		CountDownTimer,
		InProcess
	}

	public GameObject CountDownPlaceHolder;
	public GameObject TasksListPlaceholder;

	/// <summary>
	/// Shows the placeholder of the state. The widget has no transition animation, so the change
	/// is immediate whether or not animated is set.
	/// </summary>
	public void SetState(State state, bool animated)
	{
		CountDownPlaceHolder.SetActive(state == State.CountDownTimer);
		TasksListPlaceholder.SetActive(state == State.InProcess);
	}
}
