/*
 * One local notification: its id, title and body, the delay in milliseconds from scheduling to delivery, and its
 * own options (null to use the defaults).
 */
namespace BrataRen.Framework.Notification
{
	public class NotificationData
	{
		public int id;
		public string title;
		public string body;
		public long delay;
		public NotificationOptions options;

		public NotificationData(int id, string title, string body, long delay, NotificationOptions options = null)
		{
			this.id = id;
			this.title = title;
			this.body = body;
			this.delay = delay;
			this.options = options;
		}
	}
}
