/*
 * Keeps a table of notification data keyed by id and hands chosen entries to a platform adapter to
 * schedule. Callers first Add an entry and then Notify it by id, and Notify picks the options from
 * the call, then the entry, then the defaults. Cancel and ClearAll go straight to the adapter;
 * CancelAll also empties the table, so entries added again afterwards carry their new delays.
 */
using System;
using System.Collections.Generic;
using BrataRen.Framework.Notification.Adapter;

namespace BrataRen.Framework.Notification
{
    public class Notification : INotification
    {
        private NotificationOptions defaultOptions = null;
        /// <summary>
        /// Entries are removed only by CancelAll; until then an id stays taken.
        /// </summary>
        private Dictionary<int, NotificationData> notificationDataDict = null;
        private INotificationAdapter notificationAdapter = null;

        /// <param name="options">Default notification options.</param>
        public Notification(NotificationOptions options = null, INotificationAdapter adapter = null)
        {
            // With no adapter given, the factory supplies one for the current platform. A null
            // result from the factory throws ArgumentNullException under the name "adapter".
            notificationAdapter = (adapter == null) ? NotificationAdapterFactory.Create() : adapter;
            if (notificationAdapter == null)
            {
                throw new ArgumentNullException("adapter");
            }

            // Fallback defaults turn on autoCancel, unlike a bare NotificationOptions, whose
            // autoCancel is false.
            defaultOptions = (options == null) ? new NotificationOptions(autoCancel: true) : options;
            notificationDataDict = new Dictionary<int, NotificationData>();
        }

        #region INotification members

        /// <summary>
        /// Sets default notification options.
        /// </summary>
        /// <param name="options">Default notification options.</param>
        public void SetDefaultOptions(NotificationOptions options)
        {
            // Null is accepted here. Notify then passes null to the adapter when neither the call
            // nor the entry has options, and the Android adapter then applies only id, title, body
            // and delay.
            defaultOptions = options;
        }

        /// <summary>
        /// Gets default notification options
        /// </summary>
        /// <returns>Default notification options</returns>
        public NotificationOptions GetDefaultOptions()
        {
            return defaultOptions;
        }

        /// <summary>
        /// Adds a notification data to service. Exception throws if id is exists.
        /// </summary>
        /// <param name="id">ID of this notification. Use to update, cancel, schedule and other operations.</param>
        /// <param name="title">Title of the notification to show.</param>
        /// <param name="body">Body of the notification to show.</param>
        /// <param name="delay">Timeout in milliseconds after this notification to be deliver.(default: 0)</param>
        public void Add(int id, string title, string body, long delay = 0, NotificationOptions options = null)
        {
            // A duplicate id throws instead of overwriting, so changing an entry's text means
            // using a new id.
            if (HasNotificationWithId(id))
            {
                throw new Exception("Notification Id is exists with given id: " + id);
            }

            notificationDataDict[id] = new NotificationData(id, title, body, delay, options);
        }

        /// <summary>
        /// Adds a notification data to service. Exception throws if id is exists.
        /// </summary>
        /// <param name="data">NotificationData object includes id, title, message and detail data of notification.</param>
        public void Add(NotificationData data)
        {
            if (HasNotificationWithId(data.id))
            {
                throw new Exception("Notification Id is exists with given id: " + data.id);
            }

            notificationDataDict[data.id] = data;
        }

        /// <summary>
        /// Check if any notification data is added to service with given id.
        /// </summary>
        /// <param name="id">ID of this notification.</param>
        /// <returns>True if there is a notification added with given id, False otherwise.</returns>
        public bool HasNotificationWithId(int id)
        {
            return notificationDataDict.ContainsKey(id);
        }

        /// <summary>
        /// Notifies a notification with given options. If no options are given, the notification's own options are used, otherwise the default options.
        /// </summary>
        /// <param name="id">ID of the notification to notify.</param>
        /// <param name="options">Notification options to override.</param>
        public void Notify(int id, NotificationOptions options = null)
        {
            if (!HasNotificationWithId(id))
            {
                throw new Exception("Notification Id is NOT added with given id: " + id);
            }

            // Example: Notify(5) on an entry added without options sends defaultOptions. Notify(5,
            // o) sends o, even when the entry has its own options.
            NotificationData data = notificationDataDict[id];
            if (options == null) { options = data.options; }
            if (options == null) { options = defaultOptions; }

            notificationAdapter.Notify(data, options);
        }

        /// <summary>
        /// Cancel the notification with given id.
        /// </summary>
        /// <param name="id">ID of the notification to cancel.</param>
        public void Cancel(int id)
        {
            // The id is not checked against the table, so ids that were never added here are still
            // passed to the adapter.
            notificationAdapter.Cancel(id);
        }

        /// <summary>
        /// Cancel all of the notifications.
        /// </summary>
        public void CancelAll()
        {
            notificationDataDict.Clear();
            notificationAdapter.CancelAll();
        }

        /// <summary>
        /// Clear all of the notifications.
        /// </summary>
        public void ClearAll()
        {
            notificationAdapter.ClearAll();
        }

        #endregion
    }
}
