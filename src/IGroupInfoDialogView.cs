/// <summary>
/// Chat button states, invalid being -1, plus a connection-handle callback delegate.
/// </summary>
public enum ChatButtonState
{
    invalid = -1,
    enabled,
    muted
}

public delegate void SynergyNetworkConnectionCallback(NimbleBridge_SynergyNetworkConnectionHandle handle);
