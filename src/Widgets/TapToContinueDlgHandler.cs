/*
 * Lays out and drives one tutorial hint at a time: a message panel, an optional copy of a
 * highlighted UI element with an arrow and caption pointing at it, a skip button and a
 * tap-to-continue label. Properties are queued with SetNextProperties and become current in
 * ShowNextMessage, which resets the previous hint, applies the new one and starts a delay before
 * taps are accepted. Update watches the public position and arrow-direction fields and re-anchors
 * the frame, message panel and arrow icon only when one differs from its cached value. Taps, skips
 * and readiness are reported through the three Action fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using cyteria.bellevo.framework;
using UnityEngine;
using UnityEngine.UI;

namespace Widgets
{
	/// <summary>
	/// Update and Start also run in the editor, so changing the position fields in the inspector
	/// re-anchors the layout there.
	/// </summary>
	[ExecuteInEditMode]
	public class TapToContinueDlgHandler : BaseViewHandler , ILoggable
	{
		public Action OnSkipAction;
		public Action OnTapAction;
		public Action OnReadyDelegate;
		/// <summary>
		/// Per-anchor vertical offsets for the message panel; an anchor with no entry gets 0.
		/// </summary>
		public List<VerticalOffset> Offsets = new List<VerticalOffset>();
		public float TapDelay = 1f;
		public HorizontalAnchor HorizontalPosition;
		private HorizontalAnchor _currentHorizontalPosition;
		public VerticalAnchor VerticalPosition;
		private VerticalAnchor _currentVerticalPosition;
		public VerticalDirection ArrowDirection;
		private VerticalDirection _currentArrowDirection;
		public Animation DialogAnimation;
		public CanvasGroup ParentCanvasGroup;
		public RectTransform Container;
		public Text Title;
		public Text Message;
		public Text MiddleCaption;
		public RectTransform TapArea;
		public RectTransform ArrowContainer;
		public Text ArrowCaption;
		public GameObject ArrowIcon;
		public Animation ArrowAnimation;
		public GameObject TapToContinueArrowLabel;
		public float NormalArrowWidth = 59;
		public float NormalArrowContainerWidth = 640;
		public float ArrowTextOffset = 30;
		public float MinimumNormalScale = 0.7f;
		public int NormalFontSize = 28;
		public int SmallFontSize = 18;
		public float ArrowContainerRightOffset = 50;
		public float HighlightedElementNormalWidth = 290;
		public float HighlightedElementMinimalWidth = 200;
		public RectTransform MessageContainer;
		public RectTransform Frame;
		public Button SkipButton;
		public Text SkipButtonCaption;
		public GameObject TapToContinueLabel;
		
		/// <summary>
		/// Stays false until DelayTapToContinue finishes for a tap-allowed hint; OnTap ignores taps
		/// until then.
		/// </summary>
		private bool _tapDelayExpired = false;
		/// <summary>
		/// The single copy of the highlighted element; each new one destroys the previous copy.
		/// </summary>
		private GameObject _cloneUiElement;
		private bool _isInvisible = false;
		private TapToContinueProperties _currentProperties = null;
		private TapToContinueProperties _nextProperties = null;
		/// <summary>
		/// Blocks RestoreCurrent from scheduling another restore during its two-frame wait.
		/// </summary>
		private bool _isRestoring = false;

		public void SetNextProperties(TapToContinueProperties value)
		{
			_nextProperties = value;
		}

		public void OnSkip()
		{
			if (OnSkipAction != null)
			{
				OnSkipAction();
			}
		}

		/// <summary>
		/// A tap counts only when the dialog is visible, a hint is current and its tap delay has
		/// expired.
		/// </summary>
		public void OnTap()
		{
			if (!Invisible)
			{
				if (_currentProperties != null && _tapDelayExpired)
				{
					if (OnTapAction != null)
					{
						OnTapAction();
					}
				}
			}
		}
		
		public void SetParentHidden(bool hide)
		{
			if (hide)
			{
				ParentCanvasGroup.alpha = 0;
			}
			else
			{
				ParentCanvasGroup.alpha = 1;
			}
		}

		/// <summary>
		/// Applies the queued properties without making them current or restarting the tap delay;
		/// logs an error if none are queued.
		/// </summary>
		public void OnCanChangeData()
		{
			if (_nextProperties != null)
			{
				ApplyProperties(_nextProperties);
			}
			else
			{
				if (this.IsLogEnabled())
				{
					this.LogError("no more properties");
				}
			}
		}
		
		/// <summary>
		/// Right and Top are also the enums' default values, so Update re-anchors only once a
		/// different position is set.
		/// </summary>
		private void Start()
		{
			_currentHorizontalPosition = HorizontalAnchor.Right;
			_currentVerticalPosition = VerticalAnchor.Top;
		}
		
		/// <summary>
		/// Clears the message panel and element copy now, then reapplies the same properties two
		/// frames later so AttachArrow measures the element and canvas after the delay.
		/// </summary>
		public void RestoreCurrent()
		{
			if (_currentProperties != null && !_isRestoring)
			{
				ResetProperties(_currentProperties);
				CoroutineCreator.Instance.DelayActionNumberOfFrames(DelayedRestore, 2);
				_isRestoring = true;
			}
		}

		private void DelayedRestore()
		{
			ApplyProperties(_currentProperties);
			_isRestoring = false;
		}

		public void ShowNextMessage()
		{
			// True when the object is inactive or invisible; only then is the Appear animation
			// played forward. An already-visible dialog swaps content without replaying it.
			bool isSimpleDialogShow = !(gameObject.activeSelf && !Invisible);

			gameObject.SetActive(true);
			
			if (isSimpleDialogShow)
			{
				// Invisible plays Appear with speed -1, so the speed must be set back to 1 here.
				DialogAnimation["Appear"].speed = 1;
				DialogAnimation.Play("Appear");
			}
			
			// Reactivates the children that Invisible switched off before the new content is laid
			// out.
			Invisible = false;
			
			if (_currentProperties != null)
			{
				ResetProperties(_currentProperties);
			}

			if (_nextProperties != null)
			{
				ApplyProperties(_nextProperties);
				_tapDelayExpired = false;
				TapToContinueLabel.gameObject.SetActive(false);
				if (_nextProperties.TapPlacement == TapCaptionPlacement.NearArrow)
				{
					TapToContinueArrowLabel.gameObject.SetActive(true);
					// The near-arrow label is active but transparent during the delay;
					// DelayTapToContinue turns it white.
					TapToContinueArrowLabel.GetComponent<Text>().color = Color.clear;
				}
				else
				{
					TapToContinueArrowLabel.gameObject.SetActive(false);
				}
				StartCoroutine(DelayTapToContinue());
			}
			
			// The queued properties stay in _nextProperties as well; the delay coroutine still
			// reads them.
			_currentProperties = _nextProperties;
		}

		/// <summary>
		/// After TapDelay seconds (default 1), a tap-allowed hint shows its label in the chosen
		/// place and accepts taps; OnReadyDelegate fires whether or not taps are allowed.
		/// </summary>
		private IEnumerator DelayTapToContinue()
		{
			yield return new WaitForSeconds(TapDelay); 
			if (_nextProperties.IsTapAllowed)
			{
				TapToContinueLabel.gameObject.SetActive(_currentProperties.TapPlacement == TapCaptionPlacement.NearMessage);
				if (_currentProperties.TapPlacement == TapCaptionPlacement.NearArrow)
				{
					TapToContinueArrowLabel.GetComponent<Text>().color = Color.white;
				}
				_tapDelayExpired = true;
			}

			if (OnReadyDelegate != null)
			{
				OnReadyDelegate();
			}
		}

		public bool Invisible
		{
			get
			{
				return _isInvisible;
			}
			set
			{
				// Switches every direct RectTransform child except TapArea, so the tap area stays
				// active while the content disappears.
				RectTransform rect = transform as RectTransform;
				for (int i = 0; i < rect.childCount; i++)
				{
					RectTransform obj = rect.GetChild(i) as RectTransform;
					if (obj != null && obj != TapArea)
					{
						obj.gameObject.SetActive(!value);
					}
				}
				// Only on a change from visible to invisible is Appear played backwards as a
				// fade-out.
				if (value && _isInvisible != value)
				{
					AnimationState animationState = DialogAnimation["Appear"];
					if (animationState != null)
					{
						animationState.speed = -1;
					}

					DialogAnimation.Play("Appear");
				}

				_isInvisible = value;
			}
		}
		
		public void Darken()
		{
			DialogAnimation.Play("Darken");
		}

		private void ApplyProperties(TapToContinueProperties properties)
		{
			if (MessageContainer == null)
			{
				return;
			}
			
			MessageContainer.gameObject.SetActive(true);
			
			Message.text = properties.Message;

			// Writes the public position fields; Update applies the matching anchors on a later
			// frame.
			VerticalPosition = properties.VerticalPosition;
			HorizontalPosition = properties.HorizontalPosition;
			
			if (properties.ValidateUIElement != null)
			{
				// A failed check ends the hint at once: it reports a tap to the owner and hides
				// the dialog without laying out the element.
				if (!properties.ValidateUIElement(properties.UIElement))
				{
					//если элемент не валиден (например, мы пытаемся его выделить и показать стрелку, но элемента сейчас нет на экране)
					OnTapAction();
					Invisible = true;
					return;
				}
			}
			
			if (properties.UIElement != null)
			{
				if (_cloneUiElement != null)
				{
					GameObject.Destroy(_cloneUiElement);
				}

				// The copy is parented under Container, so the original element is left in place.
				_cloneUiElement = Utils.UIUtils.CloneUIElement(properties.UIElement, Container);
				_cloneUiElement.SetActive(true);
			}

			SkipButton.gameObject.SetActive(properties.IsSkipAllowed);
			
			SkipButtonCaption.text = properties.SkipButtonText;

			Title.text = properties.Title;
			MiddleCaption.text = properties.MiddleText;
			ArrowDirection = properties.ArrowDirection;
			ArrowCaption.text = properties.ArrowText;
			ArrowIcon.gameObject.SetActive(properties.IsArrowVisible);

			if (properties.TapOverUIElement)
			{
				// Adds a full-size invisible button over the copied element, so tapping the
				// highlighted element counts as a tap. ignoreLayout keeps any layout group on the
				// copy from moving it.
				GameObject tapAreaForClone = new GameObject("TapAreaForClone");
				tapAreaForClone.AddComponent<RectTransform>();
				RectTransform rectTransform = tapAreaForClone.GetComponent<RectTransform>();
				rectTransform.anchorMin = Vector2.zero;
				rectTransform.anchorMax = Vector2.one;
				rectTransform.offsetMin = Vector2.zero;
				rectTransform.offsetMax = Vector2.zero;
				rectTransform.SetParent(_cloneUiElement.transform, false);
				tapAreaForClone.AddComponent<ClickArea>();
				tapAreaForClone.AddComponent<Button>();
				Button buttonOfCloneElement = tapAreaForClone.GetComponent<Button>();
				buttonOfCloneElement.onClick.AddListener(OnTap);
				tapAreaForClone.AddComponent<LayoutElement>();
				LayoutElement layoutElementTapArea = tapAreaForClone.GetComponent<LayoutElement>();
				layoutElementTapArea.ignoreLayout = true;
			}

			if (_cloneUiElement != null)
			{
				AttachArrow(_cloneUiElement);
			}
		}
		
		private void ResetProperties(TapToContinueProperties properties)
		{
			MessageContainer.gameObject.SetActive(false);
			HideUIElement(properties.UIElement);
		}

		/// <summary>
		/// Positions ArrowContainer against the copied element. Vertically, the arrow sits above
		/// the element for Down and below it for Up, offset by half its scaled height from the
		/// element's localPosition. Horizontally, one of three width cases applies, then the icon
		/// scale and caption font follow the element's scale.
		/// </summary>
		private void AttachArrow(GameObject element)
		{
			RectTransform elementRectTransform = element.transform as RectTransform;

			if (ArrowDirection == VerticalDirection.Down)
			{
				ArrowContainer.pivot = new Vector2(ArrowContainer.pivot.x, 0);
				// With pivot y at 0, the container's bottom lands half the scaled height above the
				// element's position, e.g. y 100, height 80, scale 1 gives 140.
				ArrowContainer.localPosition = new Vector2(ArrowContainer.localPosition.x, elementRectTransform.localPosition.y + elementRectTransform.rect.height * elementRectTransform.localScale.y / 2);
			}
			else
			{
				ArrowContainer.pivot = new Vector2(ArrowContainer.pivot.x, 1);
				ArrowContainer.localPosition = new Vector2(ArrowContainer.localPosition.x, elementRectTransform.localPosition.y - elementRectTransform.rect.height * elementRectTransform.localScale.y / 2);
			}
			
			VerticalLayoutGroup arrowContainerLayout = ArrowContainer.GetComponent<VerticalLayoutGroup>();
			RectTransform arrowIconRect = ArrowIcon.GetComponent<RectTransform>();
			
			float canvasWidth = GetCanvasWidth();
			
			// Narrow element (under 200 by default): the container starts at the element's left
			// edge, the icon takes the element's width, and left padding pushes the caption past
			// the icon.
			if (elementRectTransform.rect.width < HighlightedElementMinimalWidth)
			{
				// With the defaults and a 1080-wide canvas: Left gives 640-50-1080 = -490;
				// otherwise 320-540 = -220.
				float arrowContainerRightMargin = HorizontalPosition == HorizontalAnchor.Left ? 
					NormalArrowContainerWidth - ArrowContainerRightOffset - canvasWidth : NormalArrowContainerWidth / 2 - canvasWidth / 2;
				
				ArrowContainer.offsetMin = new Vector2(elementRectTransform.anchoredPosition.x + elementRectTransform.rect.xMin * 
					elementRectTransform.localScale.x, ArrowContainer.offsetMin.y);
				ArrowContainer.offsetMax = new Vector2(arrowContainerRightMargin, ArrowContainer.offsetMax.y);

				arrowIconRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, elementRectTransform.rect.width); 
				
				arrowContainerLayout.padding.left = (int) (elementRectTransform.rect.width * elementRectTransform.localScale.x + ArrowTextOffset);
				if (!ArrowIcon.activeSelf)
				{
					arrowContainerLayout.padding.right = 0;
					ArrowCaption.alignment = TextAnchor.MiddleCenter;
				}
				else
				{
					arrowContainerLayout.padding.right = (int) (ArrowTextOffset);
					ArrowCaption.alignment = TextAnchor.MiddleLeft;
				}
			}
			else if (elementRectTransform.rect.width < HighlightedElementNormalWidth)
			{
				// Medium element: fixed margins, no padding. For non-Left, the offsets are +220
				// and -220 on a 1080 canvas, which leaves a 640-wide centred strip if the anchors
				// span the canvas.
				float arrowContainerRightMargin = HorizontalPosition == HorizontalAnchor.Left ? 
					NormalArrowContainerWidth - ArrowContainerRightOffset - canvasWidth : NormalArrowContainerWidth / 2 - canvasWidth / 2;
				
				float arrowContainerLeftMargin = HorizontalPosition == HorizontalAnchor.Left ? 
					NormalArrowContainerWidth - ArrowContainerRightOffset - canvasWidth : -NormalArrowContainerWidth / 2 + canvasWidth / 2;
				
				ArrowContainer.offsetMin = new Vector2(arrowContainerLeftMargin, ArrowContainer.offsetMin.y);
				ArrowContainer.offsetMax = new Vector2(arrowContainerRightMargin, ArrowContainer.offsetMax.y);

				arrowContainerLayout.padding.left = 0;
				arrowContainerLayout.padding.right = 0;
			}
			else
			{
				// Wide element: the container spans from the element's scaled left edge to its
				// scaled right edge, measured against the canvas width.
				ArrowContainer.offsetMin = new Vector2(elementRectTransform.anchoredPosition.x + elementRectTransform.rect.xMin * elementRectTransform.localScale.x,
					ArrowContainer.offsetMin.y);
				ArrowContainer.offsetMax = new Vector2(-(canvasWidth - elementRectTransform.anchoredPosition.x - elementRectTransform.rect.xMax * elementRectTransform.localScale.x),
					ArrowContainer.offsetMax.y);

				arrowIconRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, NormalArrowWidth);
				
				if (!ArrowIcon.activeSelf)
				{
					arrowContainerLayout.padding.left = 0;
					arrowContainerLayout.padding.right = 0;
				}
				else
				{
					arrowContainerLayout.padding.left = (int) (NormalArrowWidth * elementRectTransform.localScale.x + ArrowTextOffset);
					arrowContainerLayout.padding.right = (int) ArrowTextOffset;
				}
				
				ArrowCaption.alignment = TextAnchor.MiddleCenter;
			}

			// Reapplies right padding after every branch: 0 without an icon, ArrowTextOffset with
			// one.
			arrowContainerLayout.padding.right = !ArrowIcon.activeSelf ? 0 : (int) ArrowTextOffset;
			// Update mirrors the icon by negating its y scale for arrow direction, so copying the
			// element's scale has to keep that sign.
			if (arrowIconRect.localScale.y > 0)
			{
				arrowIconRect.localScale = elementRectTransform.localScale;
			}
			else
			{
				arrowIconRect.localScale = new Vector2(elementRectTransform.localScale.x, -elementRectTransform.localScale.y);
			}

			// Elements scaled below MinimumNormalScale (0.7) get the small caption font.
			if (elementRectTransform.localScale.x < MinimumNormalScale)
			{
				ArrowCaption.fontSize = SmallFontSize;
			}
			else
			{
				ArrowCaption.fontSize = NormalFontSize;
			}
		}

		public void HideUIElement(RectTransform uiElement)
		{
			if (uiElement != null)
			{
				uiElement = null;
			}

			// Destroys the element copy; the argument itself is not changed.
			if (_cloneUiElement != null)
			{
				GameObject.Destroy(_cloneUiElement);
				_cloneUiElement = null;
			}
		}

		/// <summary>
		/// Clears the current hint's panel and element copy before the base close.
		/// </summary>
		public override void Close()
		{
			if (_currentProperties != null)
			{
				ResetProperties(_currentProperties);
			}
			
			base.Close();
		}

		private void Update()
		{
			if (HorizontalPosition != _currentHorizontalPosition)
			{
				switch (HorizontalPosition)
				{
					case HorizontalAnchor.Left:
						Frame.anchorMin = Vector2.zero;
						Frame.anchorMax = Vector2.up;
						Frame.pivot = new Vector2(0.5f, 0.5f);
						// Frame stretches along the left edge with its centre 320 units in from
						// it.
						Frame.anchoredPosition = new Vector2(320, Frame.anchoredPosition.y);
						ArrowContainer.pivot = new Vector2(0.5f, ArrowContainer.pivot.y);
						break;
					case HorizontalAnchor.Center:
						Frame.anchorMin = new Vector2(0.5f, 0);
						Frame.anchorMax = new Vector2(0.5f, 1);
						Frame.pivot = new Vector2(0.5f, 0.5f);
						Frame.anchoredPosition = new Vector2(0, Frame.anchoredPosition.y);
						ArrowContainer.pivot = new Vector2(0.5f, ArrowContainer.pivot.y);
						break;
					case HorizontalAnchor.Right:
						Frame.anchorMin = Vector2.right;
						Frame.anchorMax = Vector2.one;
						Frame.pivot = new Vector2(1, 0.5f);
						Frame.anchoredPosition = new Vector2(0, Frame.anchoredPosition.y);
						ArrowContainer.pivot = new Vector2(1, ArrowContainer.pivot.y);
						break;
				}

				_currentHorizontalPosition = HorizontalPosition;
			}

			if (VerticalPosition != _currentVerticalPosition)
			{
				switch (VerticalPosition)
				{
					case VerticalAnchor.Top:
						MessageContainer.anchorMin = Vector2.up;
						MessageContainer.anchorMax = Vector2.one;
						MessageContainer.pivot = new Vector2(0.5f, 1);
						break;
					case VerticalAnchor.Center:
						MessageContainer.anchorMin = new Vector2(0, 0.5f);
						MessageContainer.anchorMax = new Vector2(1, 0.5f);
						MessageContainer.pivot = new Vector2(0.5f, 0.5f);
						break;
					case VerticalAnchor.Bottom:
						MessageContainer.anchorMin = Vector2.zero;
						MessageContainer.anchorMax = Vector2.right;
						MessageContainer.pivot = new Vector2(0.5f, 0f);
						break;
				}

				float verticalOffset = 0;
				// Find returns a default VerticalOffset when no entry matches this anchor, so the
				// offset falls back to 0.
				verticalOffset = Offsets.Find(x => x.anchor == VerticalPosition).value;
				MessageContainer.anchoredPosition = new Vector2(MessageContainer.anchoredPosition.x, verticalOffset);

				_currentVerticalPosition = VerticalPosition;
			}

			if (ArrowDirection != _currentArrowDirection)
			{
				RectTransform arrowIconRect = ArrowIcon.GetComponent<RectTransform>();
				// Each direction change flips the icon's y scale, mirroring the arrow between up
				// and down.
				arrowIconRect.localScale = new Vector2(arrowIconRect.localScale.x, -arrowIconRect.localScale.y);
				
				if (ArrowDirection == VerticalDirection.Down)
				{
					ArrowCaption.alignment = TextAnchor.LowerCenter;
					arrowIconRect.anchorMin = Vector2.zero;
					arrowIconRect.anchorMax = Vector2.zero;
					arrowIconRect.pivot = Vector2.up;
				}
				else
				{
					ArrowCaption.alignment = TextAnchor.UpperCenter;
					arrowIconRect.anchorMin = Vector2.up;
					arrowIconRect.anchorMax = Vector2.up;
					arrowIconRect.pivot = Vector2.up;
				}

				_currentArrowDirection = ArrowDirection;
			}
		}
		
		/// <summary>
		/// Uses the width of the nearest CanvasScaler's rect in the parents, and falls back to the
		/// DisplayManager width when there is none.
		/// </summary>
		private float GetCanvasWidth()
		{
			float canvasWidth = cyteria.bellevo.framework.Singleton<DisplayManager>.Instance.Width;
			CanvasScaler canvasScaler = gameObject.GetComponentInParent<CanvasScaler>();
			if (canvasScaler != null)
			{
				canvasWidth = (canvasScaler.transform as RectTransform).rect.width;
			}
			return canvasWidth;
		}
		
		public enum VerticalDirection
		{
			Up,
			Down
		}

		public enum VerticalAnchor
		{
			Top,
			Center,
			Bottom
		}
		
		public enum HorizontalAnchor
		{
			Right,
			Center,
			Left
		}
		
		public enum TapCaptionPlacement
		{
			None,
			NearMessage,
			NearArrow
		}

		[Serializable]
		public struct VerticalOffset
		{
			public VerticalAnchor anchor;
			public float value;
		}

		/// <summary>
		/// Returns false when the element can't be highlighted now; ApplyProperties then ends the
		/// hint.
		/// </summary>
		public delegate bool ValidateUIElementFunc(RectTransform rect);

		public class TapToContinueProperties
		{
			public string Title;
			public string Message;
			public string MiddleText;
			public RectTransform UIElement;
			public string ArrowText;
			public bool IsArrowVisible;
			public VerticalDirection ArrowDirection;
			public bool IsSkipAllowed;
			public bool IsTapAllowed;
			public TapCaptionPlacement TapPlacement;
			public bool TapOverUIElement;
			public string SkipButtonText;
			public VerticalAnchor VerticalPosition;
			public HorizontalAnchor HorizontalPosition;
			public ValidateUIElementFunc ValidateUIElement;

			/// <summary>
			/// Null strings become empty strings, so later Text assignments never receive null.
			/// Position defaults to centre on both axes.
			/// </summary>
			public TapToContinueProperties(string title = null, string message = null, string middleText = null,
				RectTransform uiElement = null, string arrowText = null, bool isArrowVisible = false, VerticalDirection arrowDirection = VerticalDirection.Up, 
				bool isSkipAllowed = false, bool isTapAllowed = false, TapCaptionPlacement tapCaptionPlacement = TapCaptionPlacement.None,
				bool tapOverUIElement = false, string skipText = null, VerticalAnchor verticalPosition = VerticalAnchor.Center, HorizontalAnchor horizontalPosition = HorizontalAnchor.Center, ValidateUIElementFunc validateUIElement = null)
			{
				this.Title = title != null ? title : string.Empty;
				this.Message = message != null ? message : string.Empty;
				this.MiddleText = middleText != null ? middleText : string.Empty;
				this.UIElement = uiElement;
				this.ArrowText = arrowText != null ? arrowText : string.Empty;
				this.IsArrowVisible = isArrowVisible;
				this.ArrowDirection = arrowDirection;
				this.IsSkipAllowed = isSkipAllowed;
				this.IsTapAllowed = isTapAllowed;
				this.TapPlacement = tapCaptionPlacement;
				this.TapOverUIElement = tapOverUIElement;
				this.SkipButtonText = skipText != null ? skipText : string.Empty;
				this.VerticalPosition = verticalPosition;
				this.HorizontalPosition = horizontalPosition;
				this.ValidateUIElement = validateUIElement;
			}
		}
	}
}
