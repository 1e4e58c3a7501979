using UnityEngine;

namespace Widgets
{
	/// <summary>
	/// A panel shown or hidden by a switching button.
	/// </summary>
	public interface ISwitchedPanel
	{
		void SetButtonObject(GameObject buttonObject);

		/// <summary>
		/// Read-only through this interface; the button set by SetButtonObject is separate from
		/// this value.
		/// </summary>
		bool Shown
		{
			get;
		}

		string Name
		{
			get;
		}
	}
}
