/*
 * Holds the bingo popup's text fields and forwards its buttons: the view fills the texts through
 * the setters, the share button calls back into BingoPopupView and then plays a confirm sound, and
 * the skip button skips the animation.
 */
using cyteria.bellevo.framework;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A Handler class of "BingoPopup".
/// </summary>
public class BingoPopupHandler : BasePopupHandler
{
    [SerializeField]
    private Text _bingoPoints;

    [SerializeField]
    private Text _bingoWord;

    [SerializeField]
    private Text _totalPoints;

    [SerializeField]
    private Text _originalPoints;

    [SerializeField]
    private LocalizableText _bingoCaption;

    [SerializeField]
    private LocalizableText _share;

    public void SetBingoPointsText(string text)
    {
        // A null text shows as empty instead of being passed to the label.
        _bingoPoints.text = text ?? string.Empty;
    }

    public void SetBingoWordText(string text)
    {
        _bingoWord.text = text ?? string.Empty;
    }

    public void SetTotalPoints(string text)
    {
        _totalPoints.text = text ?? string.Empty;
    }

    public void SetOriginalPoints(string text)
    {
        _originalPoints.text = text ?? string.Empty;
    }
    public void OnShareButton()
    {
        (View as BingoPopupView).OnShareButton();
        Audio.AudioSignals.Instance.ButtonYes.Send();
    }

    public void OnSkipButton()
    {
        SkipAnimation();
    }

    public void OnAnimatorMove()
    {
        // While the popup is still appearing, both localizable captions are marked dirty on each
        // animator move, so they rebuild with the animated layout.
        if (IsAppeared == false)
        {
            _bingoCaption.SetAllDirty();
            _share.SetAllDirty();
        }
    }
}
