using cyteria.bellevo.framework;

/// <summary>
/// The first state: shows the loading screen, which runs the start-up and then moves to GameGS.
/// </summary>
public class LoadingGS : GameState
{
	public override void OnCreate()
	{
		ViewManager.PushView(GlobalContext.Get().NewInstance<LoadingView>());
	}
}
