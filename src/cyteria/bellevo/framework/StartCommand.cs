/*
 * Starts the app by running the injected boot launcher, then notifies the lifecycle that start has
 * happened, in that order.
 */
using cyteria.bellevo.framework;
using strange.extensions.command.api;
using strange.extensions.command.impl;

namespace cyteria.bellevo.framework
{
	public class StartCommand : EventCommand
	{
		[Inject]
		public ILifeCycle LifeCycle { get; set; }

		#region implemented abstract members of Command

		public override void Execute()
		{
			IBootLauncher old = injectionBinder.GetInstance<IBootLauncher>();
			old.Launch();
			LifeCycle.OnStart();
		}
		#endregion

	}
}
