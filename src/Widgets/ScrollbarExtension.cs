using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Widgets
{
	internal class ScrollbarExtension : MonoBehaviour
	{
		/// <summary>
		/// The fadeout duration
		/// </summary>
		private const float FADEOUT_DURATION = 0.2f;

		/// <summary>
		/// The wait before fadeout
		/// </summary>
		private const float WAIT_BEFORE_FADEOUT = 0.7f;

		/// <summary>
		/// The change treshold
		/// </summary>
		private const float CHANGE_TRESHOLD = 0.001f;

		/// <summary>
		/// The scroll rect
		/// </summary>
		[SerializeField]
		private ScrollRect _scrollRect;

		/// <summary>
		/// The always hide scroll basrs
		/// </summary>
		private bool _alwaysHideScrollBasrs = false;

		/// <summary>
		/// The visible on start.
		/// </summary>
		public bool VisibleOnStart = false;

		/// <summary>
		/// The scrollbars states.
		/// </summary>
		private enum ScrollbarsState
		{
			/// <summary>
			/// The visible
			/// </summary>
			Visible,

			/// <summary>
			/// The fading out
			/// </summary>
			FadingOut,

			/// <summary>
			/// The invisible
			/// </summary>
			Invisible
		}

		/// <summary>
		/// The current state.
		/// </summary>
		private ScrollbarsState _currentState = ScrollbarsState.Visible;

		/// <summary>
		/// The inactive time.
		/// </summary>
		private float _inactiveTime = 0f;

		/// <summary>
		/// The current normalized position.
		/// </summary>
		private Vector2 _currentNormalizedPosition;

		/// <summary>
		/// The running fade out coroutine.
		/// </summary>
		private Coroutine _hideCoroutine;

		/// <summary>
		/// Called when [start].
		/// </summary>
		private void Start()
		{
			if (_scrollRect == null)
			{
				return;
			}

			_scrollRect.onValueChanged.AddListener(a=>
			{
				OnValueChanged();
			});
			_currentNormalizedPosition = _scrollRect.normalizedPosition;
			_currentState = VisibleOnStart ? ScrollbarsState.Visible : ScrollbarsState.Invisible;
			// Alpha is set directly, without fading, so the initial state shows at once.
			SetScrollbarAlpha(_scrollRect.horizontalScrollbar, VisibleOnStart ? 1 : 0);
			SetScrollbarAlpha(_scrollRect.verticalScrollbar, VisibleOnStart ? 1 : 0);
		}

		/// <summary>
		/// Called on every frame
		/// </summary>
		public void Update()
		{
			if (_scrollRect == null)
			{
				return;
			}

			// VisibleOnStart keeps the bars shown until the first scroll clears it in
			// ShowScrollbars.
			if (_currentState == ScrollbarsState.Visible && !VisibleOnStart)
			{
				_inactiveTime += Time.deltaTime;
				if (_inactiveTime > WAIT_BEFORE_FADEOUT)
				{
					// _inactiveTime is reset here, but the state becomes FadingOut inside the
					// coroutine, so a fade is started only once.
					_hideCoroutine = StartCoroutine(HideScrollbars());
					_inactiveTime = 0f;
				}
			}
		}

		/// <summary>
		/// Called when normalized position of scroll key changed.
		/// </summary>
		private void OnValueChanged()
		{
			if (_scrollRect == null)
			{
				return;
			}

			// Only movement beyond CHANGE_TRESHOLD on an axis that has a scrollbar shows the bars,
			// so tiny layout jitter does not wake them.
			if ((_scrollRect.horizontalScrollbar != null && Math.Abs(_currentNormalizedPosition.x - _scrollRect.horizontalNormalizedPosition) > CHANGE_TRESHOLD) || (_scrollRect.verticalScrollbar != null && Math.Abs(_currentNormalizedPosition.y - _scrollRect.verticalNormalizedPosition) > CHANGE_TRESHOLD))
			{
				_currentNormalizedPosition = _scrollRect.normalizedPosition;
				if (!_alwaysHideScrollBasrs)
				{
					ShowScrollbars();
				}
			}
		}

		/// <summary>
		/// Animates the hiding of scroll bars.
		/// </summary>
		/// <returns>Animation enumerator</returns>
		private IEnumerator HideScrollbars()
		{
			if (_scrollRect == null)
			{
				yield break;
			}

			_currentState = ScrollbarsState.FadingOut;
			float currentTime = 0f;
			while (currentTime < FADEOUT_DURATION)
			{
				currentTime += Time.deltaTime;
				// Fades from 1 to 0 over FADEOUT_DURATION; the last step may overshoot and Lerp
				// clamps it to 0.
				float alpha = Mathf.Lerp(1.0f, 0, currentTime / FADEOUT_DURATION);
				SetScrollbarAlpha(_scrollRect.verticalScrollbar, alpha, true);
				SetScrollbarAlpha(_scrollRect.horizontalScrollbar, alpha, true);
				yield return null;
			}

			_currentState = ScrollbarsState.Invisible;
		}

		/// <summary>
		/// Shows the scrollbars.
		/// </summary>
		private void ShowScrollbars()
		{
			_inactiveTime = 0f;
			VisibleOnStart = false;
			if (_currentState != ScrollbarsState.Visible)
			{
				if (_currentState == ScrollbarsState.FadingOut && _hideCoroutine != null)
				{
					// Stops the fade so it cannot lower the alpha again after it has been restored
					// to 1.
					StopCoroutine(_hideCoroutine);
				}

				_currentState = ScrollbarsState.Visible;
				SetScrollbarAlpha(_scrollRect.verticalScrollbar, 1);
				SetScrollbarAlpha(_scrollRect.horizontalScrollbar, 1);
			}
		}

		/// <summary>
		/// Sets the scroll bar alpha.
		/// </summary>
		/// <param name="scrollbar">The scrollbar.</param>
		/// <param name="alpha">The alpha.</param>
		/// <param name="isFadingOut">if set to <c>true</c> [is fading out].</param>
		private void SetScrollbarAlpha(Scrollbar scrollbar, float alpha, bool isFadingOut = false)
		{
			if (scrollbar != null)
			{
				var color = scrollbar.targetGraphic.color;
				// While fading, alpha is only ever lowered, so a bar that already starts below the
				// fade value does not flash brighter.
				color.a = isFadingOut && color.a <= alpha ? color.a : alpha;
				scrollbar.targetGraphic.color = color;
			}
		}
	}
}
