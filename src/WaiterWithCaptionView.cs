/*
 * Loading overlay with a caption chosen from a LoadingOverlayCaptionType. Create sends
 * ManualSpeedSignal true before showing the waiter, and OnDisappeared sends false before the base
 * teardown, so each shown waiter pairs with one reset. The view is marked not localizable, and the
 * caption is instead localized here through the injected StringManager.
 */
using System;
using cyteria.bellevo.framework;
using Game;
using UnityEngine.UI;

public class WaiterWithCaptionView : WaiterView
{
	public override string PrefabName { get { return "WaiterWithCaption"; } }
	public override bool Localizable { get { return false; } }


	[Inject]
	public IStringManager StringManager { get; set; }
	
	public WaiterWithCaptionHandler Handler { get { return ViewHandler as WaiterWithCaptionHandler; } }
	
	public static WaiterWithCaptionView Create(LoadingOverlayCaptionType captionType = LoadingOverlayCaptionType.loadingCaptionType)
	{
    ActivityManager.ManualSpeedSignal.Send(true);
    var view = ShowWaiter<WaiterWithCaptionView>();
    // SetCaption runs right after the waiter is shown, so Handler and StringManager must be
    // available by then.
    view.SetCaption(captionType);
		return view;
	}

  public override void OnDisappeared()
  {
    ActivityManager.ManualSpeedSignal.Send(false);
    base.OnDisappeared();
  }

  public void SetCaption(LoadingOverlayCaptionType captionType)
  {
    string captionString = String.Empty;

    // Force-forfeit and forfeit share one message key; the loading type and any other value fall
    // through to the default key.
    switch (captionType)
    {
      case LoadingOverlayCaptionType.resigningCaptionType:
        captionString = "GSCNPP_TXT_RSGNNGMTCH_MSG_STRID";
        break;

      case LoadingOverlayCaptionType.forceForfeitingCaptionType:
        captionString = "GSCNPP_TXT_FRFTNGMTCH_MSG_STRID";
        break;

      case LoadingOverlayCaptionType.forfeitingCaptionType:
        captionString = "GSCNPP_TXT_FRFTNGMTCH_MSG_STRID";
        break;
          
      case LoadingOverlayCaptionType.nudgingCaptionType:
        captionString = "GSCNPP_TXT_NDNG_MSG_STRID";
        break;

      default:
        captionString = "DFLT_TXT_LDNGGM_STRID";
        break;
    }

    Handler.Caption.text = StringManager.Localize(captionString);
  }
}
