/*
 * About page whose creation fills the handler's text with the localized legal string, substituting
 * the app version and the logged-in user ID and appending linked-account IDs; its handler's button
 * opens a link taken from a localized string.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using cyteria.bellevo.framework;
using Network;


public class AboutPageHandler : BaseViewHandler 
{
	public LocalizableText AboutText;

	public void OnCSButtonPressed()
	{
		Application.OpenURL(StringManager.Instance.Localize("LNK_TXT_CSTMRSPPRT_STRID"));
	}
}

public class AboutPageView: ModalView
{
	public AboutPageView()
	{
	}

	public AboutPageHandler Handler 
	{ 
		get { return ViewHandler as AboutPageHandler; } 
	}

	public override string PrefabName
	{
		get { return "MainMenu/AboutPage"; }
	}

	public override string ParentName 
	{ 
		get { return "AllPanels/LeftPanel/DialogContainer"; }	
	}

	public override void OnCreate() 
	{ 
		var str = StringManager.Instance.Localize("ABT_LEGAL_STRID");
		var version = "5.20.0.508";
		var cl = NetworkClient.Instance.MainLoggedInClient;
		var synergyUid = cl != null? cl.SynergyUid : string.Empty;

		INimbleManager nimble = this.GlobalContext().GetInstance<INimbleManager>();
		string facebookId = nimble.GetUserInfo(Authenticator.FACEBOOK) == null ? null : nimble.GetUserInfo(Authenticator.FACEBOOK).UserID;
		string originId = nimble.GetUserInfo(Authenticator.ORIGIN) == null ? null :  nimble.GetUserInfo(Authenticator.ORIGIN).UserID;
		
		// "[USER ID]" becomes a new line "ID: <uid>" only when a client is logged in with a
		// non-empty UID; otherwise the placeholder is erased.
		string text = str.Replace("[VERSION NUMBER]",version).Replace("[USER ID]", !string.IsNullOrEmpty(synergyUid)? "\r\nID: " + synergyUid: string.Empty);
		// Each linked-account ID gets its own appended line, skipped when that account has no user
		// info or an empty ID.
		if(!string.IsNullOrEmpty(facebookId))
		{
			text+="\r\nFB ID: ";
			text+=facebookId;	
		}
		if(!string.IsNullOrEmpty(originId))
		{
			text+="\r\nOrigin ID: ";
			text+=originId;	
		}
		Handler.AboutText.text = text;
		base.OnCreate(); 
	}
}
