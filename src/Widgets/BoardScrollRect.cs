using UnityEngine.UI;
using UnityEngine;

namespace Widgets
{
	/// <summary>
	/// Scroll area of the zoomed board. Its scrollbars can be kept hidden (the board hides them
	/// while it is not zoomed in).
	/// </summary>
	public class BoardScrollRect : ScrollRect
	{
		private bool _alwaysHideScrollBars;

		public bool AlwaysHideScrollBasrs
		{
			set
			{
				_alwaysHideScrollBars = value;
				SetScrollbarVisible(horizontalScrollbar, !value);
				SetScrollbarVisible(verticalScrollbar, !value);
			}
		}

		public Vector2 NormalizedPosition
		{
			get { return normalizedPosition; }
			set { normalizedPosition = value; }
		}

		private static void SetScrollbarVisible(Scrollbar scrollbar, bool visible)
		{
			if (scrollbar != null)
			{
				scrollbar.gameObject.SetActive(visible);
			}
		}
	}
}
