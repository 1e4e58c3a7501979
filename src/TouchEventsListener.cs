/*
 * Detects a vertical drag that starts near the top or bottom screen edge, driven by lifecycle
 * callbacks. Init registers with LifeCycle and Shutdown unregisters. LC_OnScreenSizeChanged
 * supplies the height that scales every check. LC_OnTouch raises IsItMoveInImmersiveMode, and
 * LC_OnUpdate clears it once the touch has ended.
 */
using UnityEngine;
using cyteria.bellevo.framework;

public class TouchEventsListener : Singleton<TouchEventsListener>, ILifeCycleListener
{
	[Inject]
	public ILifeCycle LifeCycle 
	{
		get;
		set;
	}

	#region publics

	public void LC_OnPause(bool pause)
	{
	}
	
	public void LC_OnFocusChanged(bool focus)
	{
	}

	public void LC_OnScreenSizeChanged(int screenWidth, int screenHeight)
	{
		_screenHeight = screenHeight;
	}

	public void Init()
	{
		LifeCycle.AddListener(this);
	}
		
	public override void Shutdown()
	{
		LifeCycle.RemoveListener(this);
		base.Shutdown();
	}
	
	public bool IsItMoveInImmersiveMode { get; private set; }
	
	public void LC_OnUpdate(float dt)
	{
		// The mode stays set for 0.1 s after the last Ended, so code that polls during that window
		// still sees it.
		if (IsItMoveInImmersiveMode && !_startedAtTopEdge && !_startedAtBottomEdge && Time.time - _endedTime > 0.1f)
		{
			IsItMoveInImmersiveMode = false;
		}
	}

	public void LC_OnUpdateGUI()
	{
	}
	
	public void LC_OnApplicationQuit()
	{
	}
	
	
	public void LC_OnTouch(TouchPhase touchPhase, Vector2 position, int touchID)
	{
		if (touchPhase == TouchPhase.Began)
		{
			// At a height of 1000, a touch beginning below y 100 counts as bottom edge and one
			// above y 900 as top edge; touches in between set neither flag.
			if (position.y < _screenHeight * 0.1f)
			{
				_startedAtBottomEdge = true;
				_lastYPos = position.y;
			}
			else if (position.y > _screenHeight * 0.9f)
			{
				_startedAtTopEdge = true;
				_lastYPos = position.y;
			}
		}
		else if (touchPhase == TouchPhase.Ended)
		{
			_startedAtTopEdge = false;
			_startedAtBottomEdge = false;
			_endedTime = Time.time;
		}
		else if (touchPhase == TouchPhase.Moved)
		{
			// A move of less than 1% of the height from the last accepted y is ignored, for
			// example under 10 px at height 1000, so _lastYPos advances only on accepted moves.
			if (Mathf.Abs(position.y - _lastYPos) < _screenHeight * 0.01f)
				return;
			if (_startedAtTopEdge)
			{
				_lastYPos = position.y;
				IsItMoveInImmersiveMode = true;
			}
			else if (_startedAtBottomEdge)
			{
				_lastYPos = position.y;
				IsItMoveInImmersiveMode = true;
			}
		}
	}

	#endregion
	
	#region privates

	private bool _startedAtBottomEdge;
	private bool _startedAtTopEdge;
	private float _lastYPos;
	private float _endedTime;
	private int _screenHeight;

	#endregion
}
