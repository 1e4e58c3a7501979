/*
 * Plain data for one notification: delay in minutes, title, message, plus readable ToString.
 */
namespace Systems {
	public class Notification {
		public int FireTimeInMinutes;
		public string Title;
		public string Message;

		public override string ToString() {
			return string.Format("fireDate = {0}, title = {1}, message = {2}", FireTimeInMinutes, Title, Message);
		}
	}
}
