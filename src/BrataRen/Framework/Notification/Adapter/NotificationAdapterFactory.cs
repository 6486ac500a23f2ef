/*
 * Gives the notification adapter of the platform: Android's on Android, elsewhere one that keeps the schedule
 * and logs it.
 */
namespace BrataRen.Framework.Notification.Adapter
{
	public static class NotificationAdapterFactory
	{
		public static INotificationAdapter Create()
		{
#if UNITY_ANDROID
			return new AndroidNotificationAdapter();
#else
			return new LocalNotificationAdapter();
#endif
		}
	}
}
