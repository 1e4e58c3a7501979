using UnityEngine;

namespace UnityEngine.EventSystems
{
	/// <summary>
	/// Defines the drag threshold for the event system
	/// </summary>
	/// <remarks>
	/// idea was comming from http://forum.unity3d.com/threads/reduce-tap-sensitivity.155402/
	/// implementation approach was comming from http://forum.unity3d.com/threads/iphone-and-android-touch-mouse-input-tapcount-focus.168746/#post-1769608
	/// </remarks>
	public interface IDragThresholdSetup
	{
		/// <summary>
		/// A Vector2 gives separate horizontal and vertical thresholds, unlike the single integer
		/// pixelDragThreshold on Unity's EventSystem.
		/// </summary>
		Vector2	DragThreshold
		{
			get;
		}
	}
}
