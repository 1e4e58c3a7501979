/*
 * Shows one coin pack in the store and starts its purchase. SetProduct stores the product and
 * calls FillItemData, which sets the name, description, spaced-out price, icon and green or red
 * button styling from it. FillItemData reads _product without a null check, so the product must be
 * set before it runs. The buy button goes to BuyCoins(), which plays a click sound and calls the
 * overload taking a product. That overload tries each purchase precondition in turn and asks the
 * manager to start the purchase only if all of them pass.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;
using cyteria.bellevo.framework;

public class CoinsPackHandler : MonoBehaviour
{
    public RectTransform BuyButton;
    public Text PriceText;
    public Image Icon;
    public EqualLabelSizeItem equalLabelSizeItem;

    // products with different positions in UI
    public RectTransform BestValue;
    public RectTransform OnSale;

    // text fields from resources
    public LocalizableText Name;
    public LocalizableText Count;

    // button sprites
    public Sprite GreenNormalSprite;
    public Sprite GreenPressedSprite;
    public Sprite RedNormalSprite;
    public Sprite RedPressedSprite;

    // price text color
    public Color GreenColor;
    public Color RedColor;
    
    private MTX.ProductToSell _product;

    public void SetProduct(MTX.ProductToSell product)
    {
        _product = product;
        FillItemData();
    }

    public void BuyCoins()
    {
        // Clicks before a product is set do nothing and play no sound.
        if (_product != null)
        {
            cyteria.bellevo.framework.Singleton<Audio.AudioSignals>.Instance.Button.Send();
            BuyCoins(_product);
        }
    }

    public void FillItemData()
    {
        Name.text = _product.NameOfItem;
        Count.text = _product.Description;

        string productPrice = cyteria.bellevo.framework.Singleton<MTX.MTXManager>.Instance.GetItemPriceStringFromNimbleSKUM(_product);

        bool containsLetters = false;
        bool firstCharIsLetter = false;
        bool containsSpace = false;

        int charIndex = 0;
        // Only ASCII A-Z and a-z count as letters; digits, symbols and other scripts do not. The
        // loop records whether the first character is a letter and whether the string has any
        // space.
        foreach(char c in productPrice)
        {
            if ((c >= 'A' && c <= 'Z')
                || (c >= 'a' && c <= 'z'))
            {
                containsLetters = true;
                if (charIndex == 0)
                {
                    firstCharIsLetter = true;
                }
            }
            else if (c == ' ')
            {
                containsSpace = true;
            }
            charIndex++;
        }

        // When a price has letters joined to the amount with no space, a space is put in at each
        // switch between letters and non-letters. For example, "USD4.99" becomes "USD 4.99" and
        // "4.99EUR" becomes "4.99 EUR". Prices that already contain a space, or that have no
        // letters, are shown unchanged.
        if (containsLetters && !containsSpace)
        {
            StringBuilder builder = new StringBuilder();
            // Starting from the first character's kind means the first character never counts as a
            // switch, so no leading space is added.
            bool isLetter = firstCharIsLetter;

            foreach (char c in productPrice)
            {
                bool currentCharIsLetter = (c >= 'A' && c <= 'Z')
                    || (c >= 'a' && c <= 'z');

                if (isLetter != currentCharIsLetter)
                {
                    builder.Append(" " + c);
                    isLetter = currentCharIsLetter;
                }
                else
                {
                    builder.Append(c);
                }
            }

            PriceText.text = builder.ToString();
        }
        else
        {
            PriceText.text = productPrice;
        }

        // Best-value and on-sale packs get red text and red button sprites, and all other packs
        // get green. The same condition is repeated for both button sprites below.
        PriceText.color = !_product.IsBestValue && !_product.IsOnSale 
            ? GreenColor
            : RedColor;

        Sprite itemSprite = MTXProductSpritesConfig.GetProductSprite(_product.SpriteName);
        Icon.sprite = itemSprite;

        Button buyButton = BuyButton.GetComponent<Button>();
        // SpriteState is a struct, so this is a copy. The assignment back to buyButton.spriteState
        // is what actually changes the pressed sprite.
        SpriteState buttonState = buyButton.spriteState;
        Image buttonImage = buyButton.targetGraphic.GetComponent<Image>();
        buttonImage.sprite = !_product.IsBestValue && !_product.IsOnSale 
            ? GreenNormalSprite
            : RedNormalSprite;
        buttonState.pressedSprite = !_product.IsBestValue && !_product.IsOnSale 
            ? GreenPressedSprite
            : RedPressedSprite;
        buyButton.spriteState = buttonState;

        // Both badges are hidden whatever the product's flags are.
        BestValue.SetGameObjectActive(false);
        OnSale.SetGameObjectActive(false);
    }

    public void BuyCoins(MTX.ProductToSell product)
    {
        // The intent event is tracked before any check, so it is logged even when the purchase is
        // then blocked.
        cyteria.bellevo.framework.RiverManager.Instance.SimpleTrackingEvent(cyteria.bellevo.framework.RiverManager.CustomEvents.EVT_COINS_PURCHASE_INTENT_INFO, product.NameOfItem);

        StringManager stringManager = StringManager.Instance;

        // Each failed check shows a popup or posts an error and returns, so StartPurchase is never
        // reached.
        if (!Network.NetworkState.IsConnectedToNetwork())
        {
            PopupDlgView.Create(
                    stringManager.Localize("STOR_MENU_TITLE_STRID"),
                    stringManager.Localize("LNCH_TXT_ONNOWIFI_MSG_STRID"),
                    stringManager.Localize("OPTNS_BTN_CLS_STRID")
                    );
            return;
        }

        if (!Network.NetworkState.IsConnectedToMayhem())
        {
            MTXStorePopupView.ShowServerErrorAndExit.Post();
            return;
        }

        if (!product.HasPriceFromNimble)
        {
            // A generic billing message is shown, replaced by a sign-in message on iOS or Google
            // Play.
            string message = stringManager.Localize("MTX_BILLING_IS_NOT_AVAILABLE_STRID");
            if (Game.DefineConstants.IsIOS)
            {
                message = stringManager.Localize("MTX_YOU_MUST_BE_SIGNED_IOS_STRID");
            }
            else if (Game.DefineConstants.IsGooglePlay)
            {
                message = stringManager.Localize("MTX_YOU_MUST_BE_SIGNED_GOOGLE_PLAY_STRID");
            }

            PopupDlgView.Create(
                stringManager.Localize("STOR_MENU_TITLE_STRID"),
                message,
                stringManager.Localize("OPTNS_BTN_CLS_STRID")
            );
            return;
        }

        // A new purchase is refused while a purchase, a receipt verification or a restore is
        // already running.
        if (cyteria.bellevo.framework.Singleton<MTX.MTXManager>.Instance.IsInPurchaseProcess
            || cyteria.bellevo.framework.Singleton<MTX.MTXManager>.Instance.CurrentReceiptVerification != null
            || cyteria.bellevo.framework.Singleton<MTX.MTXManager>.Instance.IsInRestoreTransactionProcess)
        {
            PopupDlgView.Create(
                stringManager.Localize("STOR_MENU_TITLE_STRID"),
                stringManager.Localize("MTX_TRANSACTION_IS_IN_PROGRESS_STRID"),
                stringManager.Localize("OPTNS_BTN_CLS_STRID")
            );
            return;
        }

        // When this returns false, the purchase is dropped here without a popup from this method.
        if (!cyteria.bellevo.framework.Singleton<MTX.MTXManager>.Instance.CheckPendingAndRecoveredTransactions())
        {
            return;
        }

        cyteria.bellevo.framework.Singleton<MTX.MTXManager>.Instance.StartPurchase(product.NimbleSKUM);
    }
}
