/*
 * Holds the inspector references for the speed-play popup and forwards the help and no-ads switch
 * events to SpeedPlayPopupView. These references are price and balance texts, play buttons, a
 * free/paid switch, friends list, coin area, info texts and cover.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpeedPlayPopupHandler : BasePopupHandler
{
    public Text MatchPrice;
    public Text CoinsBalance;
    public RectTransform PlayButtons;
    public RectTransform FreePaidSwitchArea;
    public Slider FreePaidSwitch;
    public RectTransform FriendsList;
    public RectTransform CoinsArea;
    public RectTransform UnavailableText;
    public RectTransform FreeText;
    public GameObject PopupCover;

    /// <summary>
    /// Null when the attached view is not a SpeedPlayPopupView, so the forwarding calls need that
    /// view type.
    /// </summary>
    public SpeedPlayPopupView PopupView => View as SpeedPlayPopupView;

    public void OnHelpPressed()
    {
        PopupView.OnHelpPressed();
    }

    public void OnNoAdsSwitched()
    {
        PopupView.OnNoAdsSwitched();
    }
}
