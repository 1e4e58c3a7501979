namespace cyteria.bellevo.framework
{
	/// <summary>
	/// Invoker is in charge of receiving an action (identified as a string) and parameters asssociated to it
	/// Then forwarding them to objects that have been registered (usually a single Model that the invoker is owner of)
	/// </summary>
	public interface IActionInvoker : ILoggable
	{
		/// <summary>
		/// Runs the action depending on the string provided
		/// </summary>
		/// <param name="param">Parameters (depends on each command custom syntax)</param>
		void Invoke(params object[] param);

		/// <summary>
		/// Forces the invoker to discard its reference to its holder View
		/// It is required to have a functional MVC cycle, but also needs to happen more than once,
		/// whereas we do not want the View released, which would be the effect of unregistering the invoker from the holder View
		/// </summary>
		void Shutdown();
	}
}
