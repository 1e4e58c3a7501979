/*
 * A notification service whose scheduling and cancel calls do nothing at all.
 */
using cyteria.bellevo.framework;

namespace Systems {
	public class DummyNotificationService : Singleton<DummyNotificationService>, INotificationService {
		public void ScheduleLocalNotification(Notification notification) {
		}

		public void CancelAllNotifications() {
		}
	}
}
