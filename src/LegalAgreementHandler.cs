using System;

/// <summary>
/// Buttons of the legal agreement popup. The agreement manager fills the actions; accepting also
/// closes the popup, which the manager never does.
/// </summary>
public class LegalAgreementHandler : BasePopupHandler
{
	public Action AcceptAction;
	public Action UserAgreementAction;
	public Action PPAction;

	public LegalAgreementView LegalAgreementView
	{
		get { return View as LegalAgreementView; }
	}

	public void OnAcceptButtonPressed()
	{
		if (AcceptAction != null)
		{
			AcceptAction();
		}
		LegalAgreementView.OnClose();
	}

	public void OnUserAgreementButtonPressed()
	{
		if (UserAgreementAction != null)
		{
			UserAgreementAction();
		}
	}

	public void OnPrivacyPolicyButtonPressed()
	{
		if (PPAction != null)
		{
			PPAction();
		}
	}
}
