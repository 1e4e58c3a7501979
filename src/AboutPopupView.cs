/*
 * Resizable about popup built from one of four localized legal strings, with the version, user ID
 * and linked-account IDs filled in as on the about page. It also joins the sell ID and device ID
 * into a hidden string. The handler's switch button forwards presses to the view, which after five
 * presses copies that string to the clipboard and shows it in the input field in place of the
 * button.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using cyteria.bellevo.framework;
using Network;
using Systems;
using Game;


public class AboutPopupHandler : BasePopupHandler 
{
	public LocalizableText AboutText;
	public InputField DeviceID;
	public Button SwitchTextButton;
	public RectTransform Devider;
	public RectTransform Support;
	public RectTransform ScrollContent;

	private AboutPopupView MyView
	{
		get { return View as AboutPopupView; }
	}

	public void OnCSButtonPressed()
	{
		RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_ABOUT_CONTACT_US_INFO);
		new OpenTeslaLink();
	}

	public void SwitchTextPressed()
	{
		MyView.SwitchTextPressed();
	}
}

public class AboutPopupView: ResizablePopupView
{
	public AboutPopupView()
	{
	}

	public AboutPopupHandler Handler 
	{ 
		get { return ViewHandler as AboutPopupHandler; } 
	}

	public override string PrefabName
	{
		get { return "MainMenu/AboutPopup"; }
	}

	public override bool IsStatic
	{
		get { return true;}
	}
	
	/// <summary>
	/// Sell ID and device ID joined as "sellId, deviceId", built in OnCreate and shown only after
	/// the fifth press.
	/// </summary>
	private string _IDs;
	/// <summary>
	/// Counts switch-button presses; it is never reset, so every press from the fifth on passes the
	/// threshold.
	/// </summary>
	private int _touchCounter;

	public override void OnCreate() 
	{ 
		// Picks one of four legal strings by free or paid build and by Ralrelia or Calvirel build.
		var str = StringManager.Instance.Localize(DefineConstants.IsFree? (DefineConstants.IsRalrelia? "ABT_LEGAL_FREE_5X_STRID" : "CALVIREL_ABT_LEGAL_FREE_STRID") : (DefineConstants.IsRalrelia? "ABT_LEGAL_5X_STRID" : "CALVIREL_ABT_LEGAL_5X_STRID"));
		var version = "5.20.0.508";
		var cl = NetworkClient.Instance.MainLoggedInClient;
		var synergyUid = cl != null? cl.SynergyUid : string.Empty;
		
		INimbleManager nimble = this.GlobalContext().GetInstance<INimbleManager>();
		string facebookId = nimble.GetUserInfo(Authenticator.FACEBOOK) == null ? null : nimble.GetUserInfo(Authenticator.FACEBOOK).UserID;
		string originId = nimble.GetUserInfo(Authenticator.ORIGIN) == null ? null :  nimble.GetUserInfo(Authenticator.ORIGIN).UserID;
		
		string text = str.Replace("[VERSION NUMBER]",version).Replace("[USER ID]", !string.IsNullOrEmpty(synergyUid)? "\r\nID: " + synergyUid: string.Empty);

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

		_IDs = nimble.SellId + ", " + nimble.DeviceID;
		// The field starts empty and hidden with the button visible, so the IDs stay out of view
		// until the press threshold is met.
		Handler.DeviceID.text = String.Empty;
		Handler.DeviceID.SetGameObjectActive(false);
		Handler.SwitchTextButton.SetGameObjectActive(true);
         
		base.OnCreate();
	}
	
	public void SwitchTextPressed()
	{
		if(++_touchCounter >= 5)
		{
			// A throwaway TextEditor with the IDs selected is used to copy them to the system
			// clipboard.
			TextEditor te = new TextEditor();
			te.content = new GUIContent(_IDs);
			te.SelectAll();
			te.Copy();
			Handler.DeviceID.text = _IDs;
			Handler.DeviceID.SetGameObjectActive(true);
			Handler.SwitchTextButton.SetGameObjectActive(false);
			
		}
	}
}
