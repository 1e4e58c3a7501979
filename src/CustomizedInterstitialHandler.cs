using System;
using UnityEngine;
using UnityEngine.UI;
using cyteria.bellevo.framework;
using Systems;

public class CustomizedInterstitialHandler : BasePopupHandler
{
	#region Public (inspector configured) fields
	
	//sizing and positioning
	public float ReferenceAspect;
	public VerticalLayoutGroup CustomizedLayout;
	public GameObject ContentArea;

	public Image BackgroundImage; //not configured in inspector, but we need it for other calculations

	//Top Image and Caption
	[Header("Top Image and Caption")]
	public LayoutElement HeaderImageArea; //Game object that parents the headerHorizontalLayoutGroup
	public HorizontalLayoutGroup HeaderHorizontalLayoutGroup; //this is the crotchity one that won't adjust its layout element widths based on the content, so we have to do it manually
	public Image HeaderImage;
	
	public LayoutElement CaptionArea;
	public Text CaptionText;
	
	//Main Content
	[Header("Main Content")]
	public LayoutElement SalutationArea;
	public Text SalutationText;
	
	public LayoutElement MainTextArea;
	public Text MainTextText;

	public LayoutElement SignatureArea;
	public Text SignatureText;
	
	public LayoutElement TeacherImageArea;
	public Image TeacherImage;

	//Confirmation Button
	[Header("Confirmation Button")]
	public LayoutElement PositiveButtonArea;
	public RectTransform PositiveButtonRT;
	public Text PositiveButtonText;

	#endregion

	#region Internal fields
	
	public Action PrefabOpen;
	#endregion

	#region BasePopup Overrides
	
	protected override bool NeedDelayBeforeOpenAnim { get { return false; } }

	public override void Open()
	{
		base.Open();
		PlaySound("score_reward_letter_sound");
	}

	#endregion

	#region Event Handlers
	
	public void OnPositiveButtonPressed()
	{
		OnCloseButton();
	}

	public override void OnCloseButton()
	{
		HideAnyOnboarding(false);
		// The onboarding is left visible again before the manager cleans up and disables the
		// interstitial.
		Singleton<Game.CustomizedInterstitialManager>.Instance.CleanupAndDisable();
		
		base.OnCloseButton();
	}

	public override void OnShow()
	{
		// The view count is kept per remote message name, so a new name starts counting again at
		// zero.
		string remoteID = Singleton<RemoteConstants.RemoteConstantsManager>.Instance.SunsetJsonName;
		int showCount = Systems.SaveManager.Instance.GetInt("CUSTOM_INTERSTITIAL_VIEWCOUNT_" + remoteID, 0);
		// The count is raised before tracking, so the first show reports 1; the true argument is
		// passed through to SaveManager.SetInt as given.
		Systems.SaveManager.Instance.SetInt("CUSTOM_INTERSTITIAL_VIEWCOUNT_" + remoteID, ++showCount, true);
		// The brand reported is always Calvirel, whatever brand the app runs as.
		RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_SUNSET_MESSAGE_DISPLAYED, remoteID, Game.Brand.Calvirel.ToString(), showCount.ToString());

		base.OnShow();
	}

	#endregion

	#region Hide Onboarding
	
	public void HideAnyOnboarding(bool hide)
	{
		Singleton<Game.GameSignals>.Instance.SetVisibilityOnOnboarding.Post(hide);
	}

	#endregion
}
