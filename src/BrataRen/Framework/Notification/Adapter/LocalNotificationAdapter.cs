/*
 * The scheduler off Android: it keeps the pending notifications as the system would (one schedule for the whole
 * app, keyed by id, a new Notify replacing the old) and logs each change. ClearAll removes delivered notifications,
 * of which there are none here.
 */
using System.Collections.Generic;
using BrataRen.Framework.Logger;

namespace BrataRen.Framework.Notification.Adapter
{
	public class LocalNotificationAdapter : INotificationAdapter
	{
		static readonly Dictionary<int, NotificationData> scheduled = new Dictionary<int, NotificationData>();

		LogWriter logger = GGLogger.GetLogWriter("NotificationService.Adapter.Local");

		public static IReadOnlyDictionary<int, NotificationData> Scheduled
		{
			get { return scheduled; }
		}

		public void Notify(NotificationData data, NotificationOptions options)
		{
			scheduled[data.id] = data;
			logger.Debug(string.Format("Scheduled notification {0} \"{1}\" in {2} ms with {3}", data.id, data.title, data.delay, options));
		}

		public void Cancel(int id)
		{
			scheduled.Remove(id);
			logger.Debug("Cancelling notification with id: " + id);
		}

		public void CancelAll()
		{
			scheduled.Clear();
			logger.Debug("Cancelling all notifications.");
		}

		public void ClearAll()
		{
			logger.Debug("Clearing all notifications.");
		}
	}
}
