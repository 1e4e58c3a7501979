using cyteria.bellevo.framework;
using Engine;
using Network;
using strange.extensions.injector.api;
using Systems;

/// <summary>
/// Adds the game's bindings on top of the framework's shared ones. Singletons are bound to their
/// shared Instance, so injected and Instance users reach the same object.
/// </summary>
public class ClientBootStrap : IBootStrap
{
    public void MapBindings(ICrossContextInjectionBinder injectionBinder)
    {
        injectionBinder.Bind<IBootLauncher>().To<ClientBootLauncher>().ToSingleton();
        injectionBinder.Bind<TouchEventsListener>().ToValue(Singleton<TouchEventsListener>.Instance);
        injectionBinder.Bind<IAudioPlayer>().To<AudioPlayerProxy>().ToSingleton();
        injectionBinder.Bind<ILocStringDatabase>().ToValue(new LocStringDatabase());
        injectionBinder.Bind<IStringManager>().To<StringManager>().ToSingleton();
        injectionBinder.Bind<INimbleManager>().ToValue(Singleton<NimbleManager>.Instance);
        injectionBinder.Bind<NetworkClient>().ToValue(Singleton<NetworkClient>.Instance);
        injectionBinder.Bind<EngineAPI>().ToValue(Singleton<EngineAPI>.Instance);
        injectionBinder.Bind<IAdvertismentManager>().ToValue(Singleton<Ads.AdManager>.Instance);

        // Both set their Instance when built, and the loading screen reads it before anything
        // asks the injector for them.
        injectionBinder.GetInstance<IStringManager>();
        injectionBinder.injector.Inject(new SaveManager());
    }
}
