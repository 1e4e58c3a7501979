/*
 * Popup view for the event how-to-play screen, paired with HowToPlayEventHandler. On creation it
 * subscribes to the scene-entry and close-all signals, then gives the handler the current fall
 * event and draws the first card. It removes both subscriptions on destroy. Opening and closing
 * flags stop OnCancel from closing the popup while it is still appearing or already closing.
 */
using Game;
using cyteria.bellevo.framework;

public class HowToPlayEventView : ResizablePopupView 
{
    private HowToPlayEventHandler Handler { get { return ViewHandler as HowToPlayEventHandler;} }

    private bool _isClosing;
	private bool _isOpening;

    public override string PrefabName { get { return "Events/HowToPlayEvent";} }

    public override void OnCreate()
    {
        _isClosing = false;

        Singleton<GameSignals>.Instance.EnteringGameScene.AddListener (OnGameLeft);
        Singleton<UISignals>.Instance.CloseAvailablePopups.AddListener (OnCancel);
        
        base.OnCreate();

        Handler.SetInitialValues(Singleton<Events_Manager>.Instance.FallEvent);
        Handler.SetCardBasedOnIndex();
    }

    public override void OnDestroy()
    {
        Singleton<UISignals>.Instance.CloseAvailablePopups.RemoveListener (OnCancel);
        Singleton<GameSignals>.Instance.EnteringGameScene.RemoveListener(OnGameLeft);
        
        base.OnDestroy();
    }
    
    private void OnGameLeft()
    {
        Close();
    }

    /// <summary>
    /// Until the tutorial is completed, the back key suspends the application instead of closing
    /// the popup, and the key is reported as handled.
    /// </summary>
    public override bool OnBackKey() 
    {
        if (Singleton<Events_Manager>.Instance.FallEvent.HasCompletedTutorial())
        {
            return base.OnBackKey();
        }
        else
        {
            GlobalContext.Get().GetInstance<ILifeCycle>().SuspendApplication();
            return true;
        }
    }

    public void OnCancel()
    {
        if (_isClosing || _isOpening)
            return;
        
        _isClosing = true;
        ViewHandler.Close();
    }

    public static HowToPlayEventView Create()
    {
        HowToPlayEventView view = PopupView.ShowPopup<HowToPlayEventView>();
        return view;
    }

    public override void OnShow()
    {
        _isOpening = true;
    }

    public override void OnAppeared()
    {
        _isOpening = false;

        base.OnAppeared();
    }
}
