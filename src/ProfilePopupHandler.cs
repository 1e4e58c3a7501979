/*
 * Holds the scene references that ProfilePopupView fills with profile data. A press of the share
 * button is forwarded to that view, and then the confirm sound plays.
 */
using UnityEngine;
using UnityEngine.UI;
using cyteria.bellevo.framework;

/// <summary>
/// Popup with user avatar and informations.
/// </summary>
public class ProfilePopupHandler : BasePopupHandler
{
    #region Component references

    public Transform LoadingOverlayArea;
    public ScrollRect ScrollArea;
    public LocalizableText Caption;
    public SquareAvatarInMainListScript Avatar;
    public LocalizableText Score;
    public BestWordInProfile OnlineBestWord;
    public BestWordInProfile LocalBestWord;
    public StatsDiagram OnlineStats;
    public StatsDiagram LocalStats;
    public Text BingoValue;
    public Text ELOValue;
    public Image SignupTimeImage;
    public LocalizableText SignupTime;

    public LocalizableText LastUpdate;
    public LocalizableText Updating;

    /// <summary>
    /// ProfilePopupView swaps one of these sprites into SignupTimeImage, chosen by the profile
    /// picture's authenticator.
    /// </summary>
    public Sprite TokenFBSprite;
    public Sprite TokenOriginSprite;
    #endregion Component references

    #region UI Callbacks

    public void OnFBShareBtn()
    {
        (View as ProfilePopupView).OnFBShareButton();
        Singleton<Audio.AudioSignals>.Instance.ButtonYes.Send();
    }
    #endregion UI Callbacks

    public Button FBShareBtn;

}
