using cyteria.bellevo.framework;
using Game;

/// <summary>
/// The game itself: starts the navigation, which builds the parent and game windows and opens the
/// main menu.
/// </summary>
public class GameGS : GameState
{
	public override void OnCreate()
	{
		Singleton<NavigationManager>.Instance.Start();
	}
}
