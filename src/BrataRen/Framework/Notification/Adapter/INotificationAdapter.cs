/*
 * The platform's local-notification scheduler.
 */
namespace BrataRen.Framework.Notification.Adapter
{
	public interface INotificationAdapter
	{
		/// <summary>
		/// A later Notify with the same id replaces the earlier entry.
		/// </summary>
		void Notify(NotificationData data, NotificationOptions options);
		void Cancel(int id);
		/// <summary>
		/// CancelAll drops pending notifications; ClearAll removes delivered ones.
		/// </summary>
		void CancelAll();
		void ClearAll();
	}
}
