// Stands in for the Nimble sign-in SDK (identity, the device's anonymous account, friends) that the
// game's NimbleManager drives. Anonymous sign-in works with the device id from the setting
// NIMBLE_DEVICE_ID; Origin and Facebook sign-in answer failure; friends lists are empty. The game
// server's address is the setting MAYHEM_SERVER_URL.
using System;
using System.Collections.Generic;

public static class NimbleBridge_SignIn
{
    /// <summary>Authenticator ids, as the game names them.</summary>
    public const string ANONYMOUS = "anonymous";
    public const string FACEBOOK = "facebook";
    public const string ORIGIN = "origin";

    /// <summary>Error code answered when an authenticator is not available here.</summary>
    public const int AUTHENTICATOR_NOT_AVAILABLE = 1;

    private const string DefaultDeviceId = "device-0001";
    private const string DefaultServerUrl = "http://127.0.0.1:18080/";

    private static readonly object s_lock = new object();
    private static readonly HashSet<string> s_loggedIn = new HashSet<string>();
    private static string s_deviceId;

    /// <summary>
    /// The device's id (setting NIMBLE_DEVICE_ID, default "device-0001"); a test may set another.
    /// </summary>
    public static string DeviceId
    {
        get
        {
            lock (s_lock)
            {
                if (s_deviceId == null)
                {
                    string fromSetting = Environment.GetEnvironmentVariable("NIMBLE_DEVICE_ID");
                    s_deviceId = string.IsNullOrEmpty(fromSetting) ? DefaultDeviceId : fromSetting;
                }
                return s_deviceId;
            }
        }
        set
        {
            lock (s_lock)
            {
                s_deviceId = value;
            }
        }
    }

    /// <summary>The id of the device's anonymous account: the device id.</summary>
    public static string SynergyId
    {
        get { return DeviceId; }
    }

    /// <summary>The game server's address (setting MAYHEM_SERVER_URL, default http://127.0.0.1:18080/).</summary>
    public static string ServerUrl
    {
        get
        {
            string fromSetting = Environment.GetEnvironmentVariable("MAYHEM_SERVER_URL");
            return string.IsNullOrEmpty(fromSetting) ? DefaultServerUrl : fromSetting;
        }
    }

    /// <summary>
    /// Signs in with an authenticator and calls back at once: anonymous succeeds (error IsNull),
    /// any other answers AUTHENTICATOR_NOT_AVAILABLE.
    /// </summary>
    public static void Login(string authenticatorId, Action<NimbleBridge_Error> callback)
    {
        NimbleBridge_Error error;
        if (authenticatorId == ANONYMOUS)
        {
            lock (s_lock)
            {
                s_loggedIn.Add(authenticatorId);
            }
            error = new NimbleBridge_Error();
        }
        else
        {
            error = new NimbleBridge_Error(AUTHENTICATOR_NOT_AVAILABLE, authenticatorId + " sign-in is not available");
        }
        UnityEngine.Debug.Log("Nimble sign-in (stand-in): login " + authenticatorId + " -> " + error);
        if (callback != null)
        {
            callback(error);
        }
    }

    /// <summary>Signs out and calls back at once.</summary>
    public static void Logout(string authenticatorId, Action<NimbleBridge_Error> callback)
    {
        lock (s_lock)
        {
            s_loggedIn.Remove(authenticatorId);
        }
        if (callback != null)
        {
            callback(new NimbleBridge_Error());
        }
    }

    public static bool IsLoggedIn(string authenticatorId)
    {
        lock (s_lock)
        {
            return s_loggedIn.Contains(authenticatorId);
        }
    }

    /// <summary>Ids of the friends of a signed-in account: none.</summary>
    public static string[] GetFriendIds(string authenticatorId)
    {
        return new string[0];
    }
}
