/*
 * Caps the frame rate at 60, turns logging off and creates the global context on wake.
 */
using strange.extensions.context.impl;

namespace cyteria.bellevo.framework
{
	public class StartupContextView : ContextView
	{
		private void Awake()
		{
			UnityEngine.Application.targetFrameRate = 60;
			Logging.SetLogLevel(LogLevel.NONE);

			context = new GlobalContext(this);
		}
	}
}
