using cyteria.bellevo.framework;
using UnityEngine;

/// <summary>
/// Entry point for the client: configures logging and touch input, then picks the first game state
/// depending on automation mode.
/// </summary>
public class ClientBootLauncher : IBootLauncher, ILoggable
{
    public ClientBootLauncher(IGameStateManager gameStateManager)
    {
        _gameStateManager = gameStateManager;
    }

    public void Launch()
    {
        // Logging, off while the context was built, comes back on here, with its categories set
        // first so that everything logged during the rest of startup is filtered the same way.
        Logging.SetLoggingCategories((int) Game.LoggingDefines.GetLoggingCategories());
        Logging.SetLogLevel(LogLevel.DEBUG);
        GlobalContext context = GlobalContext.Get();
        context.GetInstance<TouchEventsListener>().Init();

        // In automation mode the Android splash screen is closed explicitly before the test
        // bootstrap state is entered.
        if (Game.DefineConstants.IsAutomationMode)
        {
            // Close UnitySplashScreen in automation mode.
            using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity")) 
                {
                    jo.Call("CloseSplashScreen");
                }
            }
        
            _gameStateManager.SetState(context.NewInstance<UIAutomationBootstrapGS>());
        }
        else
        {
            _gameStateManager.SetState(context.NewInstance<LoadingGS>());
        }
    }

    private readonly IGameStateManager _gameStateManager;
    
}
