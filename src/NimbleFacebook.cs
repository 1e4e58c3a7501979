/// <summary>
/// Callback reporting a success flag together with an error value.
/// </summary>
public delegate void FacebookCallback(bool success, NimbleBridge_Error error);
