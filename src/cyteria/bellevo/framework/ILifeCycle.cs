namespace cyteria.bellevo.framework
{
	/// <summary>
	/// Public method group
	/// </summary>
	public interface ILifeCycle
	{
		/// <summary>
		/// Adds an ILifeCycleListener event listener
		/// </summary>
		/// <param name="listener">ILifeCycleListener class object.</param>
		void AddListener(ILifeCycleListener listener);

		/// <summary>
		/// Removes an ILifeCycleListener event listener
		/// </summary>
		/// <param name="listener">ILifeCycleListener.</param>
		void RemoveListener(ILifeCycleListener listener);

		///<summary>Change the state of the listener, enabled or disabled.</summary>
		/// <param name="listener">ILifeCycleListener.</param>
		/// <param name="enable">Bool.</param>
		void EnableListener(ILifeCycleListener listener, bool enable);

		///<summary>Returns true if the listener is enabled.</summary>
		/// <param name="listener">ILifeCycleListener.</param>
		/// <returns>true if the listener is enabled.</returns>
		bool isListenerEnabled(ILifeCycleListener listener);

		///<summary>
		/// signs a activity status to LifeCycleManager.
		///Called by apps implimented nativeState again.
		///</summary>
		void OnStart();

		///<summary>
		/// Suspend Application
		///</summary>
		void SuspendApplication();
	}
}
