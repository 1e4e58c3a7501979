using System;
using cyteria.bellevo.framework;
using Engine;
using Network;
using UnityEngine;

namespace Game
{
	/// <summary>
	/// This class translates server time which comes in headers into usable object.
	/// Server time is updated at most every 5 minutes unless an update is forced.
	/// </summary>
	public class RealTime_Manager : Singleton<RealTime_Manager>, IInitializable, ILoggable, ILifeCycleListener
	{
		private const float UPDATE_THROTTLE_S = 300f;

		private bool _forceServerUpdate;
		private float _lastUpdateTime = float.Epsilon;
		private DateTime _currentServerTime = DateTime.UtcNow;
		
		[Inject]
		public ILifeCycle LifeCycle { get; set; }
		
		public void Initialize(InstanceInitializedCallback initializedCallback = null)
		{
			if (initializedCallback != null)
			{
				initializedCallback(this);
			}
			
			LifeCycle.AddListener(this);
			
			Singleton<EngineSignals>.Instance.UpdateServerTime.AddListener(OnServerTimeUpdated);
		}

		public DateTime ServerTime
		{
			get
			{
				if (TimeSyncronized)
				{
					// Extrapolates from the last sync using the unscaled realtime clock, e.g.
					// synced at realtime 100 to 12:00:00, read at realtime 160 gives 12:01:00.
					return _currentServerTime.AddSeconds(Time.realtimeSinceStartup - _lastUpdateTime);
				}
				
				// if time not syncronized get just current time
				return DateTime.UtcNow;
			}
		}

		public bool TimeSyncronized
		{
			// Zero means "never synced": _lastUpdateTime starts at float.Epsilon and is only
			// overwritten with Time.realtimeSinceStartup on a successful parse, so a sync landing
			// at realtime 0 would still read as unsynced.
			get { return Math.Abs(_lastUpdateTime) > float.Epsilon; }
		}

		public long MillisecondsSinceEpoch
		{
			get
			{
				// if time not syncronized return 0
				if (!TimeSyncronized)
				{
					// Callers get 0 rather than a local-clock value before the first sync.
					return 0L;
				}
				
				return (ServerTime - NetworkUtils.epoch).Ticks / TimeSpan.TicksPerMillisecond;
			}
		}

		public void OnServerTimeUpdated(string dateHeader)
		{
			var currentRealtime = Time.realtimeSinceStartup;
			var wasNotSyncronized = !TimeSyncronized;

			// throttle update only at the interval for performance reasons
			if (!_forceServerUpdate && !wasNotSyncronized && currentRealtime - _lastUpdateTime <= UPDATE_THROTTLE_S)
			{
				return;
			}
			
			var time = new DateTime();
			
			// try to parse server datetime in header
			if (DateTime.TryParse(dateHeader, out time))
			{
				// parsed date is in local time, revert to utc
				time = time.ToUniversalTime();

				if (this.IsLogEnabled())
				{
					this.LogInfo(string.Format("[RealTime_Manager] New server time {0}", time), LoggingCategory.Network);
				}
				
				_currentServerTime = time;
				_lastUpdateTime = currentRealtime;
				// The force flag is cleared only after a successful parse, so a bad header leaves
				// the next one still forced.
				_forceServerUpdate = false;
				
				// Captured before the fields change, so the signal is posted once, on the first
				// successful sync.
				if (wasNotSyncronized)
				{
					GameSignals.Instance.ServerTimeSynchronizedAtTheFirstTime.Post();
				}
			}
			else
			{
				this.LogError(string.Format("Unable to parse date: {0}", dateHeader), LoggingCategory.Network);
			}
		}

		#region LifeCycle Listeners

		public void LC_OnPause(bool pause)
		{
			// on resume from pause app force server time update
			_forceServerUpdate = true;
		}

		public void LC_OnFocusChanged(bool focus)
		{
			// on resume from alt+tab in Standalone app force server time update
			_forceServerUpdate = true;
		}

		#region Empty

		public void LC_OnScreenSizeChanged(int screenWidth, int screenHeight) { }

		public void LC_OnUpdate(float dt) { }

		public void LC_OnUpdateGUI() { }

		public void LC_OnApplicationQuit() { }

		public void LC_OnTouch(TouchPhase touchPhase, Vector2 position, int touchID) { }

		#endregion

		#endregion
	}
}
