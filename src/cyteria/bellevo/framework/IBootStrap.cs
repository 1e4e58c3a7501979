using strange.extensions.injector.api;

namespace cyteria.bellevo.framework
{
	/// <summary>
	/// A bootstrapper registers its bindings into the injection binder.
	/// </summary>
	public interface IBootStrap
	{
		/// <summary>
		/// Receives StrangeIoC's cross-context binder. Only bindings marked cross-context are
		/// shared with other contexts.
		/// </summary>
		void MapBindings(ICrossContextInjectionBinder injectionBinder);
	}
}
