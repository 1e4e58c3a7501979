// Stands in for the Nimble SDK's Facebook component. Facebook is not available on this host: there
// is no access token, and an app request (invite) answers failure.
// Compiled into the game assembly because it takes the game's FacebookCallback.
using System;
using System.Collections.Generic;

public class NimbleBridge_Facebook
{
    /// <summary>Error code answered because Facebook is not available.</summary>
    public const int NOT_AVAILABLE = 1;

    private static readonly NimbleBridge_Facebook s_component = new NimbleBridge_Facebook();

    public static NimbleBridge_Facebook GetComponent()
    {
        return s_component;
    }

    /// <summary>Empty: no one is signed in to Facebook.</summary>
    public string GetAccessToken()
    {
        return string.Empty;
    }

    /// <summary>No token, so no expiry: the earliest date.</summary>
    public DateTime GetExpirationDate()
    {
        return DateTime.MinValue;
    }

    public void SendAppRequest(Dictionary<string, string> parameters, string message, FacebookCallback callback)
    {
        UnityEngine.Debug.Log("Nimble Facebook (stand-in): app request not sent, Facebook is not available");
        if (callback != null)
        {
            callback(false, new NimbleBridge_Error(NOT_AVAILABLE, "Facebook is not available"));
        }
    }
}
