// Stands in for the Nimble SDK's notification center: listeners registered by notification name,
// and the notifications the other stand-ins post, delivered at once to that name's listeners.
// Compiled into the game assembly because listeners take the game's NotificationCallback.
using System;
using System.Collections.Generic;

public static class NimbleBridge_NotificationCenter
{
    private static readonly object s_lock = new object();
    private static readonly Dictionary<string, List<NimbleBridge_NotificationListener>> s_listeners = new Dictionary<string, List<NimbleBridge_NotificationListener>>();

    public static void RegisterListener(string name, NimbleBridge_NotificationListener listener)
    {
        lock (s_lock)
        {
            List<NimbleBridge_NotificationListener> listeners;
            if (!s_listeners.TryGetValue(name, out listeners))
            {
                listeners = new List<NimbleBridge_NotificationListener>();
                s_listeners[name] = listeners;
            }
            if (!listeners.Contains(listener))
            {
                listeners.Add(listener);
            }
        }
    }

    /// <summary>Removes the listener from every name it was registered for.</summary>
    public static void UnregisterListener(NimbleBridge_NotificationListener listener)
    {
        lock (s_lock)
        {
            foreach (List<NimbleBridge_NotificationListener> listeners in s_listeners.Values)
            {
                listeners.Remove(listener);
            }
        }
    }

    /// <summary>Delivers a notification to the listeners registered for its name.</summary>
    public static void Post(string name, Dictionary<string, object> userData)
    {
        NimbleBridge_NotificationListener[] receivers;
        lock (s_lock)
        {
            List<NimbleBridge_NotificationListener> listeners;
            receivers = s_listeners.TryGetValue(name, out listeners) ? listeners.ToArray() : new NimbleBridge_NotificationListener[0];
        }
        foreach (NimbleBridge_NotificationListener listener in receivers)
        {
            listener.Notify(name, userData);
        }
    }
}

public class NimbleBridge_NotificationListener : IDisposable
{
    private NotificationCallback _callback;

    public NimbleBridge_NotificationListener(NotificationCallback callback)
    {
        _callback = callback;
    }

    internal void Notify(string name, Dictionary<string, object> userData)
    {
        NotificationCallback callback = _callback;
        if (callback != null)
        {
            callback(name, userData, this);
        }
    }

    /// <summary>A disposed listener is unregistered and hears nothing more.</summary>
    public void Dispose()
    {
        _callback = null;
        NimbleBridge_NotificationCenter.UnregisterListener(this);
    }
}
