/*
 * Animates a network warning widget. On error the icon grows from 70 to 100 units, then a
 * background strip slides open to fit a localized warning, stays for ErrorTextDisplayDuration
 * seconds and slides back. Tapping the icon replays only the text part, while still in error state
 * and when no sequence is running. Restoring raises a stop flag, waits for any running error
 * sequence to notice it and end, then hides the strip, swaps in the online sprite, regrows the
 * icon and closes the widget through its view.
 */
using System;
using System.Collections;
using cyteria.bellevo.framework;
using UnityEngine;
using UnityEngine.UI;

public class NetworkErrorWidgetHandler : BaseViewHandler
{
    private const float _iconStartSize = 70;
    private const float _iconFinalSize = 100;

    /// <summary>
    /// The width the background slides out to. It is recomputed from the fitted text on each text
    /// animation before it is read, so the initial 480 is replaced.
    /// </summary>
    private float _backgroundFinalSize = 480;
    /// <summary>
    /// Set by the restoring animation and left set after that; error sequences check it between
    /// steps and end early.
    /// </summary>
    private bool _stopErrorAnimation;
    private bool _errorAnimationIsRunning;
    private bool _restoredAnimationIsRunning;

    public NetworkErrorWidgetView WidgetView { get { return View as NetworkErrorWidgetView; } }

    private bool _errorState = true;

    public Transform Background;
    public Transform NetworkIcon;
    public LocalizableText WarningText;

    public float ErrorIconAppearDuration = 0.7f;
    public float ErrorTextAppearDuration = 1f;
    public float ErrorTextDisplayDuration = 4f;

    public Sprite NetworkOnlineSprite;

    #region Animation

    public void StartNetworkErrorAnimation()
    {
        // Refuses to start while either sequence is running.
        if (_errorAnimationIsRunning || _restoredAnimationIsRunning)
            return;

        _errorAnimationIsRunning = true;
        StartCoroutine(AnimateErrorAppearance());
    }

    public void StartNetworkErrorTextAnimation()
    {
        if (_restoredAnimationIsRunning || _errorAnimationIsRunning)
            return;

        _errorAnimationIsRunning = true;
        StartCoroutine(AnimateDisplayText());
    }

    public void StartNetworkRestoredAnimation()
    {
        // Only its own flag is checked; if an error sequence is running, AnimateNetworkRestored
        // waits for it instead of refusing.
        if (_restoredAnimationIsRunning)
            return;

        _errorState = false;
        _restoredAnimationIsRunning = true;
        StartCoroutine(AnimateNetworkRestored());
    }

    public bool RestoredAnimationIsRunning { get { return _restoredAnimationIsRunning; } }

    public void OnErrorIconClick()
    {
        if (_errorState && !_errorAnimationIsRunning)
            StartNetworkErrorTextAnimation();
    }

    public override void Close(Action action)
    {
        // Stops every coroutine this handler started before the base close runs.
        this.StopAllCoroutines();
        base.Close(action);
    }

    private IEnumerator AnimateErrorAppearance()
    {
        yield return StartCoroutine(AnimateIcon());
        if (_stopErrorAnimation)
        {
            _errorAnimationIsRunning = false;
            yield break;
        }
        yield return StartCoroutine(AnimateDisplayText());
    }

    private IEnumerator AnimateDisplayText()
    {
        Background.SetGameObjectActive(true);
        WarningText.text = StringManager.Instance.Localize(Network.NetworkState.IsConnectedToNetwork() ? "NET_ERROR_GAMES_NA_STRID" : "NET_ERROR_FEATURES_NA_STRID");
        // Waits until the end of the frame after the text change before any width is read.
        yield return new WaitForEndOfFrame();
        RectTransform backgroundRect = Background.GetComponent<RectTransform>();
        float backgroundStartSize = backgroundRect.rect.width;
        ContentSizeFitter csf = Background.gameObject.GetComponent<ContentSizeFitter>();
        csf.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
        csf.SetLayoutHorizontal();
        // The final width is the fitted width; a 300 wide rect gives 300.
        _backgroundFinalSize = backgroundRect.rect.width;
        // The fitter is switched back off and the width is reset to its start value, so the slide
        // below animates the change instead of the fitter holding the preferred width.
        csf.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
        backgroundRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, backgroundStartSize);
        yield return StartCoroutine(AnimateBackgroundSlide(backgroundRect, backgroundStartSize, _backgroundFinalSize));
        if (_stopErrorAnimation)
        {
            _errorAnimationIsRunning = false;
            yield break;
        }
        yield return new WaitForSeconds(ErrorTextDisplayDuration);
        if (_stopErrorAnimation)
        {
            _errorAnimationIsRunning = false;
            yield break;
        }
        yield return StartCoroutine(AnimateBackgroundSlide(backgroundRect, _backgroundFinalSize, backgroundStartSize));
        _errorAnimationIsRunning = false;
    }

    private IEnumerator AnimateBackgroundSlide(RectTransform backgroundRect, float startSizeX, float finalSizeX)
    {
        float currentTime = 0;
        while (currentTime < ErrorTextAppearDuration)
        {
            currentTime += Time.deltaTime;
            // Mathf.Lerp clamps t to 0..1, so an overshooting last frame lands exactly on the
            // target. With a duration of 1 and frames of 0.4 s, t runs 0.4, 0.8, then 1.2, which
            // is clamped to 1.
            float lerpedX = Mathf.Lerp(startSizeX, finalSizeX, currentTime / ErrorTextAppearDuration);
            backgroundRect.sizeDelta = new Vector2(lerpedX, backgroundRect.sizeDelta.y);
            yield return null;
        }
    }

    private IEnumerator AnimateIcon()
    {
        RectTransform iconRect = NetworkIcon.GetComponent<RectTransform>();
        float currentTime = 0;
        while (currentTime < ErrorIconAppearDuration)
        {
            currentTime += Time.deltaTime;
            if (iconRect != null)
                iconRect.sizeDelta = new Vector2(Mathf.Lerp(_iconStartSize, _iconFinalSize, currentTime / ErrorIconAppearDuration), Mathf.Lerp(_iconStartSize, _iconFinalSize, currentTime / ErrorIconAppearDuration));
            yield return null;
        }
    }

    private IEnumerator AnimateNetworkRestored()
    {
        _stopErrorAnimation = true;
        // Polls each frame until the error sequence clears its flag, either at its next stop check
        // or when it finishes.
        while (_errorAnimationIsRunning)
        {
            yield return null;
        }

        Background.SetGameObjectActive(false);

        RectTransform iconRect = NetworkIcon.GetComponent<RectTransform>();
        // Resets the icon to its start size so the online icon regrows from 70, as the error icon
        // did.
        if (iconRect != null)
            iconRect.sizeDelta = new Vector2(_iconStartSize, _iconStartSize);

        Image image = NetworkIcon.GetComponent<Image>();
        if (image != null)
            image.overrideSprite = NetworkOnlineSprite;

        yield return StartCoroutine(AnimateIcon());

        WidgetView.CloseWidget();
    }
    #endregion 
}
