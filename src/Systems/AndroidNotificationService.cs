/*
 * Forwards scheduling and cancel requests to a static Java helper class through Unity's Android
 * bridge, creating a fresh class handle on each call.
 */
using UnityEngine;

using cyteria.bellevo.framework;

namespace Systems {
	public class AndroidNotificationService : Singleton<AndroidNotificationService>, INotificationService {
		public void ScheduleLocalNotification(Notification notification) {
			AndroidJavaClass cls = GetNotificationManagerHelper();
			if (cls != null) {
				// Minutes become milliseconds as a long, so 1440 minutes is passed as 86,400,000
				// without int overflow.
				cls.CallStatic("scheduleNotification", notification.FireTimeInMinutes
				                                        * 1000L * 60L, // convert from minutes to milliseconds 
														notification.Title, 
														notification.Message);
			}
		}

		public void CancelAllNotifications() {
			AndroidJavaClass cls = GetNotificationManagerHelper();
			cls.CallStatic("cancelAllNotifications");
		}

		public static AndroidJavaClass GetNotificationManagerHelper() {
			return new AndroidJavaClass("com.ea.scrabble.notifications.NotificationManagerHelper");
		}
	}
}
