/// <summary>
/// Callback delegate that receives a network connection handle.
/// </summary>
public delegate void NetworkConnectionCallback(NimbleBridge_NetworkConnectionHandle handle);
