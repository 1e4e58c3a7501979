/*
 * Forwards the maintenance popup's center button and outside clicks to the view, which requests
 * server constants again. The center button also shows the Shield image for one second.
 */
using System.Collections;
using cyteria.bellevo.framework;
using UnityEngine;
using UnityEngine.UI;

public class ServerMaintenanceDlgHandler : BasePopupHandler {

	public Image Shield;

	ServerMaintananceDlgView PopupView {
		get { return View as ServerMaintananceDlgView; } 
	}


    public void OnCenterButton()
    {
	    PlayCloseSoundFlag = true;
        ShowShield();
        PopupView.OnCenterButton ();
    }

    public override void OnMisclick()
    {
		// Clicks that belong to a move in immersive mode are ignored.
		if (Singleton<TouchEventsListener>.Instance.IsItMoveInImmersiveMode)
		{
			return;
		}

        PlayCloseSoundFlag = true;
		PopupView.OnMisclickButton ();
    }

    public void ShowShield()
    {
        StartCoroutine(ShowShildCoroutine());
    }

    private IEnumerator ShowShildCoroutine()
    {
        Shield.gameObject.SetActive(true);
        yield return new WaitForSeconds(1.0f);
        Shield.gameObject.SetActive(false);
    }
}
