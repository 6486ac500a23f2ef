/*
 * A schedule of local notifications: entries are added by id, then scheduled with Notify, cancelled or cleared.
 */
namespace BrataRen.Framework.Notification
{
	public interface INotification
	{
		void Add(NotificationData data);
		bool HasNotificationWithId(int id);
		void Notify(int id, NotificationOptions options = null);
		void Cancel(int id);
		void CancelAll();
		void ClearAll();
	}
}
