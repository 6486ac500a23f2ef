/*
 * Wraps a Notification instance behind a readiness gate, so calls made before configuration are
 * logged and dropped instead of forwarded. Awake must run before Start. Awake creates the inner
 * Notification. Start then reads the shared Context, copies any default options and stored
 * notification entries into it, and only after that sets isReady. Every public call goes through
 * CheckIsReady first. When the service is not ready, that call logs a warning and returns early,
 * with null or false where a value is expected. If the context named by
 * NotificationServiceConstants.CONTEXT_NAME is absent, isReady stays false for the rest of the
 * object's life.
 */
using BrataRen.Framework.Context;
using BrataRen.Framework.Logger;
using BrataRen.Framework.Services;
namespace BrataRen.Framework.Notification
{
    public class NotificationProvider : IProvider, INotification
    {
        private LogWriter logger = GGLogger.GetLogWriter("NotificationService");

        /// <summary>
        /// Set to true only at the end of InitWithContext; the internal setter also lets other code
        /// in this assembly change it.
        /// </summary>
        public bool isReady { get; internal set; }

        private Notification notification;

        public NotificationProvider()
        {
        }

        public void Awake()
        {
            // Both constructor arguments are passed as null; all configuration reaches the inner
            // object later, through SetDefaultOptions and Add in InitWithContext.
            notification = new Notification(null, null);
        }

        public void Start()
        {
            InitWithContext();
        }

        public void Destroy()
        {
        }

        public void Notify(int id, NotificationOptions options = null)
        {
            if (!CheckIsReady())
            {
                return;
            }

            notification.Notify(id, options);
        }

        public void Cancel(int id)
        {
            if (!CheckIsReady())
            {
                return;
            }

            notification.Cancel(id);
        }

        public void CancelAll()
        {
            if (!CheckIsReady())
            {
                return;
            }

            notification.CancelAll();
        }

        public void ClearAll()
        {
            if (!CheckIsReady())
            {
                return;
            }

            notification.ClearAll();
        }

        public void SetDefaultOptions(NotificationOptions options)
        {
            if (!CheckIsReady())
            {
                return;
            }

            notification.SetDefaultOptions(options);
        }

        public NotificationOptions GetDefaultOptions()
        {
            if (!CheckIsReady())
            {
                return null;
            }

            return notification.GetDefaultOptions();
        }

        public void Add(int id, string title, string body, long delay = 0, NotificationOptions options = null)
        {
            if (!CheckIsReady())
            {
                return;
            }

            notification.Add(id, title, body, delay, options);
        }

        public void Add(NotificationData data)
        {
            if (!CheckIsReady())
            {
                return;
            }

            notification.Add(data);
        }

        /// <summary>
        /// Returns false rather than throwing when the service is not ready, so a false result
        /// cannot tell "not ready" apart from "no such id".
        /// </summary>
        public bool HasNotificationWithId(int id)
        {
            if (!CheckIsReady())
            {
                return false;
            }

            return notification.HasNotificationWithId(id);
        }

        private bool CheckIsReady()
        {
            if (!isReady)
            {
                logger.Warning(
                  "NotificationService is not ready. Please check your configuration.");
                return false;
            }

            return true;
        }

        private void InitWithContext()
        {
            Context.Context context = Context.Context.GetInstance();
            // Without this context the method returns before setting isReady, so CheckIsReady
            // rejects every later call.
            if (!context.HasContext(NotificationServiceConstants.CONTEXT_NAME))
            {
                logger.Critical("Context does not have " +
                  NotificationServiceConstants.CONTEXT_NAME +
                  ". So we won't be able to use NotificationService.");
                return;
            }


            // Both data entries are optional and are looked up by key under the same context name.
            // Each is cast to its expected type, so a stored value of another type throws
            // InvalidCastException.
            if (context.ContainsData(NotificationServiceConstants.CONTEXT_NAME,
                            NotificationServiceConstants.DEFAULT_OPTIONS))
            {
                notification.SetDefaultOptions(
                        (NotificationOptions)context.GetData(
                        NotificationServiceConstants.CONTEXT_NAME,
                        NotificationServiceConstants.DEFAULT_OPTIONS));
            }

            if (context.ContainsData(NotificationServiceConstants.CONTEXT_NAME,
                                        NotificationServiceConstants.NOTIFICATIONS))
            {
                // The stored value must be a NotificationData array; its elements are added in
                // array order.
                NotificationData[] noti_data = (NotificationData[])context.GetData(NotificationServiceConstants.CONTEXT_NAME,
                                                             NotificationServiceConstants.NOTIFICATIONS);
                foreach (var item in noti_data)
                {
                    notification.Add(item);
                }

            }

            // isReady is set only after every entry has been added, so an exception thrown above
            // leaves the service not ready.
            isReady = true;
        }
    }
}
