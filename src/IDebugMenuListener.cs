/*
 * Lifecycle listener for a debug menu that adds an explicit Init step.
 */
using cyteria.bellevo.framework;

public interface IDebugMenuListener : ILifeCycleListener
{
    void Init();
}
