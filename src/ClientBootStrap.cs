using cyteria.bellevo.framework;
using strange.extensions.injector.api;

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
    }
}
