using UnityEngine;

namespace cyteria.bellevo.framework
{
	/// <summary>
	/// Handling method for receiving life cycle event.
	/// </summary>
	public interface ILifeCycleListener
	{
		/// <summary>
		/// Wraps OnApplicationPause().
		/// </summary>
		/// <param name="pause">If set to <c>true</c>, then paused, else false.</param>
		void	LC_OnPause(bool pause);

		/// <summary>
		/// Wraps OnApplicationFocus().
		/// </summary>
		/// <param name="focus">If set to <c>true</c>, then focused, else false.</param>
		void	LC_OnFocusChanged(bool focus);

		/// <summary>
		/// Wraps OnScreenSizeChanged(). (mayhem name - uses origin name)
		/// </summary>
		/// <param name="screenWidth">new screen width.</param>
		/// <param name="screenHeight">new screen height.</param>
		void	LC_OnScreenSizeChanged(int screenWidth, int screenHeight);

		/// <summary>
		/// Wraps Update
		/// </summary>
		/// <param name="dt">float delta time</param>
		void	LC_OnUpdate(float dt);

		/// <summary>
		/// Wraps OnGUI() for draw something on the framebuffer
		/// </summary>
		void	LC_OnUpdateGUI();

		/// <summary>
		/// Handle dealloc and do the finalization operation.
		/// </summary>
		void	LC_OnApplicationQuit();

		/// <summary>
		/// Handle touch event.
		/// </summary>
		/// <param name="touchPhase">Touch phase.</param>
		/// <param name="position">X,Y position of touched point.</param>
		/// <param name="touchID">Touch I.</param>
		void LC_OnTouch(TouchPhase touchPhase, Vector2 position, int touchID);
	}
}
