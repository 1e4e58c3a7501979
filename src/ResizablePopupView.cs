/*
 * Fits a popup frame to the height of its scrolling content and re-lays out texts once scrolling
 * settles. ResetFrame, run one frame after an orientation change, first records the frame height
 * and the gap between the frame and the scroll area. It then sizes the frame from the content
 * height, shrinks the dialog when the frame would not fit its parent, and re-checks scrolling at
 * end of frame. OnDestroy restores the recorded height, unit scale and initial scroll position.
 */
using System;
using cyteria.bellevo.framework;
using UnityEngine;

/// <summary>
/// Base class for popups that can adjust their height base on their content.
/// </summary>
public class ResizablePopupView : PopupView
{
	// Original popup frame height to be set on destroy.
	private float _originalFrameHeight;

	// Delta between the original frame height and the scroll area length.
	private float _scrollDelta;

	// Flag to indicate that the popup has been initialized.
	private bool _initDone;

	/// <summary>
	/// The stored position is the last vertical position seen by LC_OnUpdate, and the initial
	/// position is captured once in InitPopup so that OnDestroy can restore it.
	/// </summary>
	private float _storedScrollPosition;
	private float _initialScrollPosition;

	/// <summary>
	/// Seconds the scroll position has held still, which is counted up to the settle time below.
	/// </summary>
	private float _scrollDelay;
	private const float _textUpdateRequired = 0.2f;

	protected BasePopupHandler PopupHandler { get { return ViewHandler as BasePopupHandler; } }

	public override void OnDestroy ()
	{
		SetFrameHeight(_originalFrameHeight);

		var popup = PopupHandler;

		if (popup != null)
		{
			popup.transform.localScale = Vector3.one;

			if (popup.DialogContainer != null)
			{
				popup.DialogContainer.localScale = Vector3.one;
			}
		}

		ResetScrollPosition();
		base.OnDestroy();
	}

    public override void LC_OnUpdate (float dt)
	{
		if (PopupHandler.ResizableScrollArea != null && PopupHandler.ResizableScrollArea.content != null)
		{
			// A move of more than 0.01 in normalized units restarts the settle timer.
			if (Math.Abs(PopupHandler.ResizableScrollArea.verticalNormalizedPosition - _storedScrollPosition) > 0.01f )
			{
				_storedScrollPosition = PopupHandler.ResizableScrollArea.verticalNormalizedPosition;
				_scrollDelay = 0;
			}
			else if (_scrollDelay < _textUpdateRequired)
			{
				_scrollDelay += dt;
				// With dt 0.15 the timer reads 0.15 and then 0.30, which exceeds 0.2, so texts are
				// recalculated once; the else-if guard then stops counting until the next scroll.
				if (_scrollDelay > _textUpdateRequired)
				{
					LocalizableText.RecalculateTexts(PopupHandler.gameObject);
				}
			}
		}

	}

    private void InitPopup()
	{
		if (!_initDone)
		{
			if (PopupHandler != null && PopupHandler.ResizableFrame != null)
			{
				_originalFrameHeight = PopupHandler.ResizableFrame.rect.height;

				if (PopupHandler.ResizableScrollArea != null)
				{
					_initialScrollPosition = PopupHandler.ResizableScrollArea.verticalNormalizedPosition;
					var scrollRectHeight = Math.Abs( (PopupHandler.ResizableScrollArea.transform as RectTransform).rect.height);
					// A frame of 600 with a scroll rect of 400 gives 200, the height the frame
					// needs besides the scroll area.
					_scrollDelta = _originalFrameHeight - scrollRectHeight;
				}
			}

			// Set even when no frame is found, so these values are captured at most once.
			_initDone = true;
		}
	}

	public override void OnOrientationChanged ()
	{
		var cont = GameObject.Find(ParentName);

		if (cont != null)
		{
            PopupHandler.gameObject.transform.SetParent(cont.transform, false);  
		}

		// ResetFrame runs one frame later, after the reparenting above.
		CoroutineCreator.Instance.DelayActionOneFrame(ResetFrame);
	}

	protected void AdjustDialogScale(float scale)
	{
		if (PopupHandler != null && PopupHandler.DialogContainer != null)
		{
			PopupHandler.DialogContainer.localScale = new Vector3(scale, scale, scale);
			LocalizableText.RecalculateTexts(PopupHandler.gameObject);
			PixelPerfectImage.RecalculateImages(PopupHandler.gameObject);
		}
	}

	protected void SetScrollEnabled(bool enabled)
	{
		if (PopupHandler != null && PopupHandler.ResizableScrollArea != null)
		{
			PopupHandler.ResizableScrollArea.enabled = enabled;

			if (!enabled)
			{
				// Zero puts the content at its bottom-left end.
				PopupHandler.ResizableScrollArea.normalizedPosition = Vector2.zero;
			}

			if (PopupHandler.ResizableScrollArea.verticalScrollbar != null)
			{
				PopupHandler.ResizableScrollArea.verticalScrollbar.gameObject.SetActive(enabled);
			}
		}
	}

	protected void SetFrameHeight(float height)
	{
		if (PopupHandler != null && PopupHandler.ResizableFrame != null)
		{
			PopupHandler.ResizableFrame.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
		}
	}

	private void ResetScrollPosition()
	{
		if (PopupHandler.ResizableScrollArea != null)
		{
			PopupHandler.ResizableScrollArea.verticalNormalizedPosition = _initialScrollPosition;
		}
	}

	private bool NeedScrolling()
	{
		if (PopupHandler.ResizableScrollArea != null && PopupHandler.ResizableScrollArea.content != null)
		{
			// Scrolling is needed only when the content is strictly taller than the viewport.
			return PopupHandler.ResizableScrollArea.content.rect.height >
			(PopupHandler.ResizableScrollArea.transform as RectTransform).rect.height;
		}

		return false;
	}

	protected void UpdateScrolling()
	{
		if (PopupHandler != null)
		{
			SetScrollEnabled(NeedScrolling());
		}
	}

	protected void UpdateScrollingDelayed()
	{
		CoroutineCreator.Instance.DelayActionEndOfFrame(UpdateScrolling);
	}

	protected virtual void ResetFrame()
	{
		InitPopup();

		if (PopupHandler != null && _initDone)
		{
			float resizeH = _originalFrameHeight;

			// first determine the required height
			if (PopupHandler.ResizableScrollArea != null && PopupHandler.MinHeight > 0 && PopupHandler.MaxHeight > 0)
			{
				float scrollViewContentHeight = PopupHandler.ResizableScrollArea.content.rect.height;
				// Content of 900 plus a gap of 200 gives 1100, which becomes 800 if MaxHeight is
				// 800.
				resizeH = (scrollViewContentHeight + _scrollDelta).Clamp(PopupHandler.MinHeight, PopupHandler.MaxHeight);
			}

			// then apply it to the popup
			if (PopupHandler.ResizableFrame != null && resizeH > 0)
			{
				RectTransform rt = PopupHandler.ResizableFrame.transform.parent as RectTransform;
				float parentH = rt.rect.height;

				// With resizeH 800, a parent of 700 and padding 50, actualH is 600 and scale is
				// 0.75.
				float actualH = Math.Min(resizeH, parentH - PopupHandler.FrameVerticalPadding * 2);
				float scale = actualH / resizeH;

				// scaledown for aspect less than 9/16 - is required only for portrait mode
                if (PopupHandler.DialogContainer != null && DisplayManager.Instance.IsPortrait)
				{
					// In portrait the scale is further capped by a factor derived from the display
					// aspect, and the frame height is recomputed from that scale.
					scale = scale.Min(DisplayManager.Instance.Aspect.Map(9/16.0f, 3/4.0f, 0.89f, 0.61f));
					actualH = (resizeH * scale).Ceil();
				}

				SetFrameHeight(actualH);
				AdjustDialogScale(scale);
				// The scroll check is deferred until the resized layout has been applied.
				UpdateScrollingDelayed();
			}
		}
	}
}
