/*
 * Contract for scheduling a local notification and for cancelling scheduled notifications.
 */
namespace Systems
{
	public interface INotificationService
	{
		void ScheduleLocalNotification(Notification notification);
		void CancelAllNotifications();
	}
}
