using cyteria.bellevo.framework;

public static class BaseViewExtensions
{
    /// <summary>
    /// The application's global context, so views can create and inject new instances.
    /// </summary>
    public static GlobalContext GlobalContext(this BaseView view)
    {
        return cyteria.bellevo.framework.GlobalContext.Get();
    }
}
