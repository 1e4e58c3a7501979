/*
 * Opens the network error widget, registers it with the navigation manager and forwards show calls
 * to its handler; the error animation starts as soon as the view is created.
 */
using System;
using cyteria.bellevo.framework;

public class NetworkErrorWidgetView : HUDView
{
    public Action OnClose;

    public override string PrefabName { get { return "Popup/NetworkErrorWidget"; } }

    public NetworkErrorWidgetHandler Handler { get { return ViewHandler as NetworkErrorWidgetHandler; } }

    public static NetworkErrorWidgetView Create()
    {
        NetworkErrorWidgetView widgetView = GlobalContext.Get().NewInstance<NetworkErrorWidgetView>();

        ViewManager.Instance.PushView(widgetView);

        // The view is registered and positioned before Open, and CloseWidget clears this reference
        // again.
        Game.NavigationManager.Instance.ErrorWidgetView = widgetView;
        Game.NavigationManager.Instance.DefineErrorWidgetPosition();

        widgetView.Open();

        return widgetView;
    }

    public override void OnCreate()
    {
        base.OnCreate();
        Handler.StartNetworkErrorAnimation();
    }

    public void ShowNetworkRestored()
    {
        Handler.StartNetworkRestoredAnimation();
    }

    public bool RestoredAnimationIsRunning { get { return Handler.RestoredAnimationIsRunning; } }

    public void ShowErrorText()
    {
        Handler.StartNetworkErrorTextAnimation();
    }

    public void CloseWidget()
    {
        Game.NavigationManager.Instance.ErrorWidgetView = null;
        Handler.Close();
        // OnClose runs after the handler close call; the restoring animation ends by calling this
        // method.
        if (OnClose != null)
            OnClose();
    }
}
