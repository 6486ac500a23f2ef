/*
 * A schedule of local notifications: entries are added by id, then scheduled with Notify, cancelled or cleared.
 */
namespace BrataRen.Framework.Notification
{
	public interface INotification
	{
		void SetDefaultOptions(NotificationOptions options);
		NotificationOptions GetDefaultOptions();
		void Add(int id, string title, string body, long delay = 0, NotificationOptions options = null);
		void Add(NotificationData data);
		bool HasNotificationWithId(int id);
		void Notify(int id, NotificationOptions options = null);
		void Cancel(int id);
		void CancelAll();
		void ClearAll();
	}
}
