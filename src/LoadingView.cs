using UnityEngine;

using cyteria.bellevo.framework;

using Game;
using Systems;
using Engine;
using Network;
using Utils;
using Audio;
using RemoteConstants;
using Resources = UnityEngine.Resources;
using System;
using Ads;

public class LoadingView : WaiterView
{
	private const float MIN_SPLASH_TIME = 2.0f;

	[Inject]
	public IAudioPlayer audioPlayer { get; set; }

    public override string PrefabName
    {
        get { return "Loading/Splash1"; }
    }

	public override bool Localizable 
	{ 
		get { return false; } 
	} 

	public LoadingHandler Handler 
	{ 
		get { return ViewHandler as LoadingHandler; } 
	}	

	public override CanvasLayer CanvasLayer 
	{ 
		get { return CanvasLayer.ModalViewLayer; } 
	}

	public override void OnCreate()
	{
		RiverManager.Instance.Initialize();
		StartTime = DateTime.Now;
		this.Log("ST_TIME: Create: 0");
		CoroutineCreator.Instance.DelayActionOneFrame(StartLoading);
		base.OnCreate();

		_needCloseSplashScreen = true;
	}
	
	public override void OnOrientationChanged()
	{
		base.OnOrientationChanged();

		bool isLandscape = DisplayManager.Instance.IsLandscape;
		bool isPortrait = DisplayManager.Instance.IsPortrait;

		Handler.RalreliaBackgroundLandscape.gameObject.SetActive(isLandscape);
		Handler.RalreliaScabbleLogoLandscape.gameObject.SetActive(isLandscape);
		Handler.RalreliaEALogoLandscape.gameObject.SetActive(isLandscape);
		Handler.RalreliaLogoLandscape.gameObject.SetActive(isLandscape);

		Handler.RalreliaBackgroundPortrait.gameObject.SetActive(isPortrait);
		Handler.RalreliaScabbleLogoPortrait.gameObject.SetActive(isPortrait);
		Handler.RalreliaEALogoPortrait.gameObject.SetActive(isPortrait);
		Handler.RalreliaLogoPortrait.gameObject.SetActive(isPortrait);

		Handler.CalvirelBackgroundLandscape.gameObject.SetActive(isLandscape);
		Handler.CalvirelScabbleLogoLandscape.gameObject.SetActive(isLandscape);
		Handler.CalvirelEALogoLandscape.gameObject.SetActive(isLandscape);
		Handler.CalvirelLogoLandscape.gameObject.SetActive(isLandscape);
		Handler.CalvirelLandscapeText.gameObject.SetActive(isLandscape && DefineConstants.IsCalvirel);

		Handler.CalvirelBackgroundPortrait.gameObject.SetActive(isPortrait);
		Handler.CalvirelScabbleLogoPortrait.gameObject.SetActive(isPortrait);
		Handler.CalvirelEALogoPortrait.gameObject.SetActive(isPortrait);
		Handler.CalvirelLogoPortrait.gameObject.SetActive(isPortrait);
		Handler.CalvirelPortraitText.gameObject.SetActive(isPortrait && DefineConstants.IsCalvirel);	
	}

	public override bool OnBackKey()
	{
		GlobalContext.Get().GetInstance<ILifeCycle>().SuspendApplication();
		return true;
	}

	#region hack to old bootstraper
	bool _needCloseSplashScreen;
	int updateFrames;
	public override void LC_OnUpdateGUI()
	{
		if (_needCloseSplashScreen && updateFrames>=3)
		{
#if UNITY_ANDROID
			using(var UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			using(var activity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				activity.Call("CloseSplashScreen");
			}
#endif
			_needCloseSplashScreen = false;
			updateFrames = 0;
		}
		else
		{
			updateFrames++;
		}
	}
	#endregion 
	private IInitializable[] _initializables;
	private int _initializableIndex;

	private AndroidJavaObject activity;

	public static DateTime StartTime;
	public override void LC_OnUpdate(float dt)
	{
		if (_initializables != null)
		{
			if (_initializableIndex < _initializables.Length)
			{
				TimeSpan ST_TIME = DateTime.Now - StartTime;
				this.Log("ST_TIME. " + ST_TIME.ToString() + ". " + _initializables[_initializableIndex].ToString());

				string name = _initializables[_initializableIndex].ToString().ToLower();
				if(name.Contains("admanager"))
				{
					RiverManager.Instance.ComposeAppLoadingTimeEvent(5, ((int)ST_TIME.TotalMilliseconds).ToString(), false);
				}
				else if(name.Contains("canvas"))
				{
					RiverManager.Instance.ComposeAppLoadingTimeEvent(6, ((int)ST_TIME.TotalMilliseconds).ToString(), false);
				}
				else if(name.ToLower().Contains("network.usercache"))
				{
					RiverManager.Instance.ComposeAppLoadingTimeEvent(7, ((int)ST_TIME.TotalMilliseconds).ToString(), false);
				}
				else if(name.ToLower().Contains("utils.signaldispatcher"))
				{
					RiverManager.Instance.ComposeAppLoadingTimeEvent(8, ((int)ST_TIME.TotalMilliseconds).ToString(), false);
				}

				_initializables[_initializableIndex++].Initialize();
			}
			else
			{
				_initializables = null;
				CheckVersionTransitionStep();
			}
		}
	}

	private void StartLoading()
	{
		_initializableIndex = 0;
		Systems.SaveManager.Instance.Initialize();
		
		_initializables = new IInitializable[]
		{
			Singleton<SignalDispatcher>.Instance, //Must be the first Singleton to initialize because other Singletons can use signals inside Initialize
			audioPlayer,
			Singleton<AudioEventsListener>.Instance,
			Singleton<ThemeManager>.Instance,
			Singleton<GameSettings>.Instance,
			StringManager.Instance,
			Singleton<UserCache>.Instance,
			ViewManager.Instance,
			Singleton<DisplayManager>.Instance,
			Singleton<EngineAPI>.Instance,
			Singleton<MayhemClientDefines>.Instance,
			Singleton<NetworkErrorHandler>.Instance,
			Singleton<RemoteConstants.RemoteConstantsManager>.Instance,
			Singleton<RemoteConstants.ServerRemoteConstantsManager>.Instance,
			Singleton<TBWOTD_Manager>.Instance,
			Singleton<RealTime_Manager>.Instance,
			Singleton<Events_Manager>.Instance,
			Singleton<NetworkClient>.Instance, //must be initialized AFTER all singletons it subscribes to signals
			Singleton<NimbleLoginsListener>.Instance,
			Singleton<MatchSessionManager>.Instance,
			Singleton<NavigationManager>.Instance,
			Singleton<WebImageCache>.Instance,
			Singleton<MTX.MTXManager>.Instance,
			Singleton<AdManager>.Instance,
			Singleton<RateAppManager>.Instance,
			Singleton<LocalNotificationManager>.Instance,
			Singleton<CustomizedInterstitialManager>.Instance,
		};
		EnvironmentConsistency.Check();
	}

	private void CheckVersionTransitionStep()
	{
		TimeSpan ST_TIME = DateTime.Now - StartTime;
		this.Log("ST_TIME. " + ST_TIME.ToString() + ". CheckVersionTransitionStep");
		SecondLineLoading();
	}

	private void SecondLineLoading()
	{
		TimeSpan ST_TIME = DateTime.Now - StartTime;
		this.Log("ST_TIME. " + ST_TIME.ToString() + ". SecondLineLoading");
		Singleton<CheckStorageSize>.Instance.ShowIfNeeded(()=>{
			CoroutineCreator.Instance.DelayActionOneFrame(()=>{
				LoadCachedMatches();
			});
		});
	}

	private void LoadCachedMatches()
	{
		CurrentDefines.WasThisPaidVersionBefore = SaveManager.Instance.GetBool("ThereWasPaidVersion", false);

		Ads.AdSignals.Instance.WasUpgradedFromPaid.Send(CurrentDefines.WasThisPaidVersionBefore);

		if(SaveManager.Instance.ThereWasLegacySave)
		{
			IAudioPlayer audio = GlobalContext.Get().GetInstance<IAudioPlayer>();
			
			if (audio != null)
			{
				try
				{
					audio.LoadOptionsFromLocalPrefs();
				}
				catch (Exception ex)
				{
					this.LogError("Can't LoadOptionsFromLocalPrefs: " + ex);
				}
			}
		}

		//Loading Matches
		int nOfflineMatchesLoaded = 0;
		int nOnlineMatchesLoaded = 0;
		int nRecentOnlineMatchesLoaded = 0;

		TimeSpan ST_TIME = DateTime.Now - StartTime;
		this.Log("ST_TIME. " + ST_TIME.ToString() + ". Load Local and cached matches");

		var rm = RiverManager.Instance;
		rm.ComposeAppLoadingTimeEvent(4, ((int)ST_TIME.TotalMilliseconds).ToString(), false);
		nOfflineMatchesLoaded = MatchSessionManager.Instance.LoadRecentLocalMatches();
		try
		{
		}
		catch (Exception ex)
		{
			this.LogError("LoadCachedOnlineMatches(): " + ex);
		}


		ST_TIME = DateTime.Now - StartTime;
		this.Log("ST_TIME. " + ST_TIME.ToString() + ". nOfflineM=" + nOfflineMatchesLoaded + ". nOnlineM=" + nOnlineMatchesLoaded + ". nRecentM=" + nRecentOnlineMatchesLoaded + ". nLoadedUsersInCache=" + UserCache.Instance.LoadedUsers);
		rm.ComposeAppLoadingTimeEvent(3, ((int)ST_TIME.TotalMilliseconds).ToString(), false);
		rm.ComposeAppLoadingTimeEvent(9, UserCache.Instance.LoadedUsers.ToString(), false);
		rm.ComposeAppLoadingTimeEvent(10, (nOfflineMatchesLoaded + nOnlineMatchesLoaded + nRecentOnlineMatchesLoaded).ToString(), false);//10

		rm.ComposeAppLoadingCacheEvent(4, nOnlineMatchesLoaded.ToString(), false);
		rm.ComposeAppLoadingCacheEvent(5, nRecentOnlineMatchesLoaded.ToString(), false);
		rm.ComposeAppLoadingCacheEvent(6, nOfflineMatchesLoaded.ToString(), true);

		if(HasForcedUpdateVersion())
		{
			LaunchLegalAgreement();
		}			
	}

	private bool HasForcedUpdateVersion()
	{
		bool haveForceUpdate = true;
		string appVersionUntill = RemoteConstantsManager.Instance.ForcedUpdateVersion;
		string[] verStrings = appVersionUntill.Split('.');
		int verMjr; int.TryParse(verStrings[0], out verMjr);
		int verMnr; int.TryParse(verStrings[1], out verMnr);
		int verBld; int.TryParse(verStrings[2], out verBld);
		
		string appVersion = "5.20.0.508";
		string[] currentVerStrings = appVersion.Split('.');
		int currentVerMjr; int.TryParse(currentVerStrings[0], out currentVerMjr);
		int currentVerMnr; int.TryParse(currentVerStrings[1], out currentVerMnr);
		int currentVerBld; int.TryParse(currentVerStrings[2], out currentVerBld);
		
		if (verMjr > currentVerMjr)
		{
			haveForceUpdate = false;
		}
		else if (verMjr == currentVerMjr)
		{
			if (verMnr > currentVerMnr)
			{
				haveForceUpdate = false;
			}
			else if (verMnr == currentVerMnr)
			{
				if (verBld > currentVerBld)
				{
					haveForceUpdate = false;
				}
			}
		}

		if(!haveForceUpdate)
		{
			ShowForceUpdate();
		}
		return haveForceUpdate;
	}

	private PopupDlgView CreateForceUpdatePopup()
	{
		StringManager strMngr = StringManager.Instance;
		string strTitle  =  strMngr.Localize("UPDATE_FORCED_TITLE_STRID");
		string strBody  =  strMngr.Localize("UPDATE_FORCED_BODY_STRID");
		string strOkBtn =  strMngr.Localize("UPDATE_FORCED_BUTTON_STRID");
		
		return PopupDlgView.Create(strTitle, strBody, strOkBtn, true, TextAnchor.MiddleCenter, true, true);
	}

	private void ShowForceUpdate()
{
		var popup = CreateForceUpdatePopup();
		popup.OnMisclick = null;
		popup.OnClose = delegate{
			//OpenURL Market
			Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.game");
			ShowForceUpdate();//Reopen popup if player didn't update app
		};
	}

	private void LaunchLegalAgreement()
	{
		Singleton<LegalAgreementManager>.Instance.StartLegalAgreementProcess(()=>{
            cyteria.bellevo.framework.CoroutineCreator.Instance.DelayActionOneFrame(ShowUpdateProposal);
		});
	}

	private void ShowUpdateProposal()
	{
		TimeSpan ST_TIME = DateTime.Now - StartTime;
		this.Log("ST_TIME. " + ST_TIME.ToString() + ". ShowUpdateProposal()");
		Singleton<UpdateProposal>.Instance.ShowIfNeeded(()=>{
			CoroutineCreator.Instance.DelayActionOneFrame(Finalling);
		});
	}

	private void Finalling()
	{
		TimeSpan ST_TIME = DateTime.Now - StartTime;
		this.Log("ST_TIME. " + ST_TIME.ToString() + ". Finalling");
		System.Action callback = () =>
		{
			GameStateManager.SetState(this.GlobalContext().NewInstance<GameGS>());
			audioPlayer.PlaySound("MusicSoundId", true);
		};
		Singleton<DictionariesUpdater>.Instance.UpdateDictionariesIfNeeded(callback);
	}

}
