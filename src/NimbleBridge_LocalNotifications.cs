/*
 * Wraps the native NimbleCInterface library's local notification calls. Each public method
 * forwards to the extern of matching name and returns its result. Only scheduleNotification
 * converts anything: it turns the DateTime fire date into the double Unix timestamp the native
 * side takes. Instances hold no state, and since the constructor is private, GetComponent hands
 * out a new one on every call.
 */
using System;
using System.Runtime.InteropServices;

public class NimbleBridge_LocalNotifications
{
		/// <summary>
		/// Name of the event for a received local notification; none of the methods here use it.
		/// </summary>
		public const string NOTIFICATION_LOCAL_NOTIFICATION_RECEIVED = "nimble.notification.localNotificationReceived";

		private NimbleBridge_LocalNotifications ()
		{
		}

		public static NimbleBridge_LocalNotifications GetComponent()
		{
				return new NimbleBridge_LocalNotifications();
		}

		public void registerForLocalNotifications()
		{
				NimbleBridge_NimbleLocalNotifications_registerForLocalNotifications();
		}

		/// <summary>
		/// Failures come back as the native NimbleBridge_Error value rather than as exceptions.
		/// </summary>
		public NimbleBridge_Error scheduleNotification(NimbleBridge_LocalNotifications.NimbleLocalNotification notification)
		{
				// How the DateTime is turned into a timestamp, including how its Kind is treated,
				// is up to MarshalUtility.
				double unixTime = MarshalUtility.DateTimeToUnixTimeStamp (notification.fireDate);
				return NimbleBridge_NimbleLocalNotifications_scheduleNotification(notification.title, notification.message, unixTime, notification.notificationId);
		}

		public void cancelAllNotifications()
		{
				NimbleBridge_NimbleLocalNotifications_cancelAllNotifications ();
		}

		public void cancelNotification(string notificationId)
		{
				NimbleBridge_NimbleLocalNotifications_cancelNotification (notificationId);
		}

		public bool isEnabled()
		{
				return NimbleBridge_NimbleLocalNotifications_isEnabled ();
		}

		public void setEnabled(bool enable)
		{
				NimbleBridge_NimbleLocalNotifications_setEnabled (enable);
		}

		/// <summary>
		/// The count is unsigned, so a negative badge count cannot be passed.
		/// </summary>
		public NimbleBridge_Error setBadgeCount(uint count, string title, string message)
		{
				return NimbleBridge_NimbleLocalNotifications_setBadgeCount (count, title, message);
		}

		public uint getBadgeCount()
		{
				return NimbleBridge_NimbleLocalNotifications_getBadgeCount ();
		}

		/// <summary>
		/// Value type, so scheduleNotification gets a copy and only reads its fields.
		/// </summary>
		public struct NimbleLocalNotification
		{
				public string title;
				public string message;
				public DateTime fireDate;
				public string notificationId;
		}

		#region externs

		/// <summary>
		/// Strings and bools here use default P/Invoke marshalling; a bool defaults to a 4-byte
		/// Win32 BOOL.
		/// </summary>
		[DllImport("NimbleCInterface")]
		private static extern void NimbleBridge_NimbleLocalNotifications_registerForLocalNotifications();

		[DllImport("NimbleCInterface")]
		private static extern NimbleBridge_Error NimbleBridge_NimbleLocalNotifications_scheduleNotification(string title, string message, double fireDate, string lnId);

		[DllImport("NimbleCInterface")]
		private static extern void NimbleBridge_NimbleLocalNotifications_cancelAllNotifications();

		[DllImport("NimbleCInterface")]
		private static extern void NimbleBridge_NimbleLocalNotifications_cancelNotification(string lnID);

		[DllImport("NimbleCInterface")]
		private static extern bool NimbleBridge_NimbleLocalNotifications_isEnabled();

		[DllImport("NimbleCInterface")]
		private static extern void NimbleBridge_NimbleLocalNotifications_setEnabled(bool enable);

		[DllImport("NimbleCInterface")]
		private static extern NimbleBridge_Error NimbleBridge_NimbleLocalNotifications_setBadgeCount(uint count, string title, string message);
		
		[DllImport("NimbleCInterface")]
		private static extern uint NimbleBridge_NimbleLocalNotifications_getBadgeCount();

		#endregion
}
