/*
 * Forwards the store popup's back button, outside clicks, page switches and restore-purchases
 * requests to the MTXStorePopupView held as the base handler's View.
 */
using UnityEngine;
using UnityEngine.UI;
using cyteria.bellevo.framework;

public class MTXStorePopupHandler : BasePopupHandler
{
    public RectTransform PageCoins;
    public RectTransform PageCustomize;
    public RectTransform RemoveAdsSection;
    public RectTransform BoardsSection;
    public RectTransform TilesSection;
    public LabelSizeEqualityController LabelSizeEqualityController;

    public Text CoinsBalance;
    public GameObject BalanceArea;
    public GameObject TogglesArea;
    public GameObject PaidCaption;

    public Toggle CoinsToggle;
    public Toggle CustomizeToggle;

    public Text RestorePurchasesInfoText;
    public GameObject RestorePurchasesProgress;
    public Button RestorePurchasesButton;

    public MTXStorePopupView StoreView
    {
        get
        {
            return View as MTXStorePopupView;
        }
    }

    public void OnBackButton()
    {
        // Sets the flag for a close sound before the view handles the back action.
        PlayCloseSoundFlag = true;
        StoreView.OnBackButton();
    }

    public override void OnMisclick()
    {
        // Clicks outside are ignored before the popup has appeared and during an immersive-mode
        // move, so neither case closes it.
        if (!IsAppeared)
            return;

        if (Singleton<TouchEventsListener>.Instance.IsItMoveInImmersiveMode)
            return;

        PlayCloseSoundFlag = true;
        StoreView.OnMisclick();
    }


    public void ActivatePage(int page)
    {
        // The int is cast directly to Page, so it must match a Page value.
        StoreView.ActivatePage((MTXStorePopupView.Page)page);
    }

    public void OnClickRestorePurchases()
    {
        StoreView.OnClickRestorePurchases();
    }
}
