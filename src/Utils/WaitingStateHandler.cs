/*
 * Runs two separate checks on each LC_OnUpdate call. It polls the update callback until the
 * callback first returns true, then drops it. It also counts a millisecond timeout down and fires
 * the elapsed callback once at zero, unless StopTimer ran first. Frame time is truncated to whole
 * milliseconds, so a dt of 0.0167 subtracts 16.
 */
using System;
using cyteria.bellevo.framework;

namespace Utils
{
	public sealed class WaitingStateHandler : LifeCycleListener, ILoggable
	{
		public WaitingStateHandler(int timeOut, WaitingStateUpdateAction onUpdateAction, Action onTimerElapsedAction)
		{
			_onUpdateAction = onUpdateAction;
			_onTimerElapsedAction = onTimerElapsedAction;

			_timeOut = timeOut;
			_timerStarted = true;
		}
		public void StopTimer()
		{
			_timerStarted = false;
		}
		public override void LC_OnUpdate(float dt)
		{
			if (_onUpdateAction != null)
			{
				if (_onUpdateAction() == true)
				{
					_onUpdateAction = null;
				}
			}

			if (_timerStarted == true)
			{
				_timeOut -= (int)(dt * 1000);
				if (_timeOut <= 0)
				{
					_timerStarted = false;

					if (_onTimerElapsedAction != null)
					{
						_onTimerElapsedAction();
					}
				}
			}
		}

		#region Private Members

		private WaitingStateUpdateAction _onUpdateAction;
		private Action _onTimerElapsedAction;

		private bool _timerStarted;
		private int _timeOut;

		#endregion
	}
} // End of namespace "Utils"
