/*
 * Legal agreement popup: OnClose dismisses it, and the back key suspends the application instead
 * of closing it.
 */
using cyteria.bellevo.framework;
using UnityEngine;

public class LegalAgreementView : ResizablePopupView
{
	public override string PrefabName
	{
		get { return "Loading/LegalAgreement"; }
	}

	public LegalAgreementHandler LegalAgreementPopupHandler
	{
		get { return ViewHandler as LegalAgreementHandler; }
	}

	public static LegalAgreementView Create()
	{
		var popup = PopupView.ShowPopup<LegalAgreementView>();
		return popup;
	}

	public void OnClose()
	{
		Close();
	}

	public override bool OnBackKey()
	{
		GlobalContext.Get().GetInstance<ILifeCycle>().SuspendApplication();
		return true;
	}
}
