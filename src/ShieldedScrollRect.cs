using UnityEngine.UI;

/// <summary>
/// Base of the game's own scroll areas (see NetworkRefreshableScrollRect); behaves as ScrollRect.
/// </summary>
public class ShieldedScrollRect : ScrollRect
{
}
