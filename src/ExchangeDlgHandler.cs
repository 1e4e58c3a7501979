/*
 * Receives the exchange dialog's button and back events and forwards them to the ExchangeDlgView
 * it is attached to, which holds the exchange logic. It also holds the scene references (shelf,
 * rack, exchange button, hint text, flag) that the view fills in and reads.
 */
using Elements;
using UnityEngine;
using UnityEngine.UI;
using Widgets;
using cyteria.bellevo.framework;

public class ExchangeDlgHandler : BasePopupHandler 
{
    public Widgets.ExchangeRack            TilesShelf;
    public Image                           TilesShelfBackground;
    public Transform                       LetterPlaceholder;
    public Widgets.Rack                    PlayerRack;
    public Button                          ExchangeButton;
    public LocalizableText                 HintMessage;
    public Image                           FlagImage;

    private ExchangeDlgView ExchangeView { get { return View as ExchangeDlgView; } }

    /// <summary>
    /// Returns early while TouchEventsListener reports IsItMoveInImmersiveMode, so a tap during
    /// that state does not cancel the dialog.
    /// </summary>
    public void OnCancel()
    {
        if (Singleton<TouchEventsListener>.Instance.IsItMoveInImmersiveMode)
        {
            return;
        }

        PlayCloseSoundFlag = true;
        ExchangeView.OnCancel();
    }

    public void OnExchange()
    {
        ExchangeView.OnExchange();
    }

    public void OnHelp()
    {
        ExchangeView.OnHelp();
    }

    /// <summary>
    /// The cancel runs through the view first, so its callbacks and signals fire before the base
    /// back handling.
    /// </summary>
    public override void OnBack()
    {
        ExchangeView.OnCancel();
        base.OnBack();
    }
}
