/*
 * Notification callback with name, user data and listener, plus user event types.
 */
using System.Collections.Generic;
public delegate void NotificationCallback(string name, Dictionary<string,object> userData, NimbleBridge_NotificationListener listener);
public enum NimbleBridge_NotificationType {USER_CONNECTED, USER_DISCONNECTED, USER_JOINED, USER_KICKED, USER_LEFT};
