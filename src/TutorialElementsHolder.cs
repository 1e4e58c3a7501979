/*
 * Holds the tutorial's on-board UI pieces and shows or hides the top and bottom text boxes, the
 * grey bar and the cross overlay. New text and elements made visible fade in through a CanvasGroup
 * coroutine, while empty text or a false flag hides the element at once. The two text setters
 * behave alike, each on its own label and container.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Widgets;

public class TutorialElementsHolder : MonoBehaviour
{
  public Text TopBoardLabel;
  public RectTransform TopTextContainer;

  public Text BottomBoardLabel;
  public RectTransform BottomTextContainer;
  public RectTransform BottomGreyBar;

  public GameBoardCrossPainter CrossPainter;
  public Text CrossTopText;
  public Text CrossBottomText;

  public Text BlinkingMessage;
  public RectTransform TileAnimation;
  public Board Board;
  public Rack OriginalRack;


  public Color CrossColorFirst, CrossColorSecond;
  public float FadeInDuration = 1f;

  public void SetTopBoardText(string value)
  {
    if(false == String.IsNullOrEmpty(value))
    {
      // Only changed text replays the fade; setting the same text again just makes sure the
      // container is active.
      bool isTextChanged = value != TopBoardLabel.text;
      TopBoardLabel.text = value;

      if(isTextChanged)
      {
        StartCoroutine(Fade(TopTextContainer));
      }
      else
      {
        TopTextContainer.gameObject.SetActive(true);
      }
    }
    else
    {
      TopBoardLabel.text = String.Empty;
      TopTextContainer.gameObject.SetActive(false);
    }
  }

  IEnumerator Fade(RectTransform rect)
  {
    CanvasGroup canvas = rect.GetComponent<CanvasGroup>();
    if (canvas)
    {
      rect.gameObject.SetActive(true);

      float duration = FadeInDuration;
      float currentTime = 0;
      canvas.alpha = 0;
      while (currentTime < duration)
      {
        // Each frame moves alpha part of the way from its current value toward 1, so it eases in:
        // with a duration of 1 and frames of 0.1s, alpha goes 0, 0.1, 0.28. Without a CanvasGroup
        // the element is not activated.
        canvas.alpha = Mathf.Lerp(canvas.alpha, 1, currentTime / duration);
        currentTime += Time.deltaTime;
        yield return null;
      }
    }
  }

  public void SetBottomBoardText(string value)
  {
    if (false == String.IsNullOrEmpty(value))
    {
      bool isTextChanged = value != BottomBoardLabel.text;
      BottomBoardLabel.text = value;

      if (isTextChanged)
      {
        StartCoroutine(Fade(BottomTextContainer));
      }
      else
      {
        BottomTextContainer.gameObject.SetActive(true);
      }
    }
    else
    {
      BottomBoardLabel.text = String.Empty;
      BottomTextContainer.gameObject.SetActive(false);
    }
  }

  public void SetGreyBarIsVisible(bool value)
  {
    if(value)
    {
      // The grey bar fades in again on every true call, with no check for whether it is already
      // shown.
      StartCoroutine(Fade(BottomGreyBar));
    }
    else
    {
      BottomGreyBar.gameObject.SetActive(false);
    }
  }

  public void SetCrossIsVisible(bool value)
  {
    if(value)
    {
      // The cross painter's transform is taken as a RectTransform so it can share the same fade.
      StartCoroutine(Fade(CrossPainter.transform as RectTransform));
    }
    else
    {
      (CrossPainter.transform as RectTransform).gameObject.SetActive(false);
    }
  }
}
