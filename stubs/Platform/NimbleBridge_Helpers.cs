// Stands in for the small helper types of the Nimble SDK's C# bridge that the game's bridge files
// (src/NimbleBridge_*.cs) build on: the callback registry, the AOT callback attribute, handle and
// data types their native calls return, and the bridge log. No native object is ever handed out on
// this host, so these only hold what the managed side gives them.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// Marks a static method that native code calls back (as AOT.MonoPInvokeCallbackAttribute).
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class MonoPInvokeCallbackAttribute : Attribute
{
    public MonoPInvokeCallbackAttribute(Type type)
    {
    }
}

/// <summary>
/// Keeps managed callbacks for native calls: MakeCallbackData gives a key that travels through the
/// native side, GetData turns it back into the object. Callbacks run at once on the calling thread.
/// </summary>
public class NimbleBridge_CallbackHelper
{
    private static readonly NimbleBridge_CallbackHelper s_instance = new NimbleBridge_CallbackHelper();

    private readonly object _lock = new object();
    private readonly Dictionary<long, object> _data = new Dictionary<long, object>();
    private long _nextKey = 1;

    public static NimbleBridge_CallbackHelper Get()
    {
        return s_instance;
    }

    public IntPtr MakeCallbackData(object data)
    {
        lock (_lock)
        {
            long key = _nextKey++;
            _data[key] = data;
            return new IntPtr(key);
        }
    }

    public object GetData(IntPtr callbackData)
    {
        lock (_lock)
        {
            object data;
            return _data.TryGetValue(callbackData.ToInt64(), out data) ? data : null;
        }
    }

    public void RunOnMainThread(IntPtr callbackData, Action action)
    {
        action();
    }

    public void RunOnMainThread(Action action)
    {
        action();
    }
}

/// <summary>
/// Base of the sign-in conductors the game may hand to the identity component.
/// </summary>
public interface NimbleBridge_AuthenticationConductor
{
}

/// <summary>
/// Handed to a migration conductor when a player from an earlier migration is waiting.
/// </summary>
public class NimbleBridge_PendingMigrationResolver
{
    private readonly IntPtr _handle;

    internal NimbleBridge_PendingMigrationResolver(IntPtr handle)
    {
        _handle = handle;
    }
}

/// <summary>
/// A persona (a named profile of a signed-in account).
/// </summary>
public class NimbleBridge_Persona : SafeHandle
{
    private NimbleBridge_Persona() : base(IntPtr.Zero, true)
    {
    }

    internal NimbleBridge_Persona(IntPtr handle) : base(IntPtr.Zero, true)
    {
        SetHandle(handle);
    }

    public override bool IsInvalid
    {
        get { return handle == IntPtr.Zero; }
    }

    protected override bool ReleaseHandle()
    {
        return true;
    }

    /// <summary>Frees a persona array returned by native code; none is ever returned here.</summary>
    internal static void NimbleBridge_IdentityPersona_deletePersonaArray(IntPtr array)
    {
    }
}

/// <summary>
/// The signed-in account's profile as native code returns it; the game reads nothing from it.
/// </summary>
public struct NimbleBridge_UserInfo
{
}

/// <summary>
/// The signed-in account's personal id data as native code returns it; the game reads nothing from it.
/// </summary>
public struct NimbleBridge_PidInfo
{
}

/// <summary>
/// A group handle; the detailed group adds its details on top.
/// </summary>
public class NimbleBridge_GroupsGroup : SafeHandle
{
    internal NimbleBridge_GroupsGroup(IntPtr handle) : base(IntPtr.Zero, true)
    {
        SetHandle(handle);
    }

    public override bool IsInvalid
    {
        get { return handle == IntPtr.Zero; }
    }

    protected override bool ReleaseHandle()
    {
        return true;
    }
}

/// <summary>
/// Handles of network connections the SDK opens; the game only passes them along.
/// </summary>
public class NimbleBridge_NetworkConnectionHandle
{
}

public class NimbleBridge_SynergyNetworkConnectionHandle
{
}

/// <summary>
/// A request to the SDK's own server that a game callback may prepare.
/// </summary>
public class NimbleBridge_SynergyRequest
{
}

/// <summary>
/// The bridge's log.
/// </summary>
public static class NimbleBridge_Log
{
    /// <summary>Logs an error of the bridge under a tag.</summary>
    public static void LOGES(string tag, string message)
    {
        UnityEngine.Debug.LogError("Nimble " + tag + ": " + message);
    }
}
