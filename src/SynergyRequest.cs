/// <summary>
/// Callback delegate that receives a NimbleBridge_SynergyRequest.
/// </summary>
public delegate void SynergyRequestPreparingCallback(NimbleBridge_SynergyRequest request);
