/*
 * Key strings the notification provider uses to find its context and, within it, default options
 * and stored notifications.
 */
namespace BrataRen.Framework.Notification
{
  public static class NotificationServiceConstants
  {
      public static readonly string CONTEXT_NAME = "NotificationContext";
      public static readonly string NOTIFICATIONS = "Notifications";
      public static readonly string DEFAULT_OPTIONS = "NotificationOptions";
  }
}
