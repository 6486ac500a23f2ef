/*
 * A plain bag of per-notification settings that the adapter copies onto a platform notification
 * builder. A null string or array, or a number of 0, means the setting is left at the builder's
 * default. interval is turned into milliseconds only by the adapter. Clone gives an independent
 * options object for callers that adjust defaults, and ToString formats every field for logging.
 */
using System;

namespace BrataRen.Framework.Notification
{
    public class NotificationOptions : ICloneable
    {
        public string smallIcon;
        public string largeIcon;
        public bool autoCancel;
        public string sound;
        public string ticker;
        /// <summary>
        /// The adapter passes this array to the builder unchanged.
        /// </summary>
        public long[] vibratePattern;
        public bool isRepeating;
        /// <summary>
        /// The Android adapter always applies an interval, so even with the MINUTE default it sets
        /// 60000 ms when no other interval is chosen.
        /// </summary>
        public NotificationInterval interval;
        /// <summary>
        /// Only values above zero reach the builder.
        /// </summary>
        public int number;
        public bool alertOnce;
        public string color;
        public string group;
        public string sortKey;

        /// <summary>
        /// Every field is optional, and autoCancel defaults to false here, while Notification's own
        /// fallback options set it to true.
        /// </summary>
        public NotificationOptions(string smallIcon = null, string largeIcon = null, bool autoCancel = false, string sound = null, string ticker = null, long[] vibratePattern = null, bool isRepeating = false, NotificationInterval interval = NotificationInterval.MINUTE, int number = 0, bool alertOnce = false, string color = null, string group = null, string sortKey = null)
        {
            this.smallIcon = smallIcon;
            this.largeIcon = largeIcon;
            this.autoCancel = autoCancel;
            this.sound = sound;
            this.ticker = ticker;
            this.vibratePattern = vibratePattern;
            this.isRepeating = isRepeating;
            this.interval = interval;
            this.number = number;
            this.alertOnce = alertOnce;
            this.color = color;
            this.group = group;
            this.sortKey = sortKey;
        }

        #region ICloneable members

        /// <summary>
        /// A memberwise copy. vibratePattern copies only the array reference, so changing an
        /// element through the clone also changes the original.
        /// </summary>
        public object Clone()
        {
            return new NotificationOptions(
                smallIcon: this.smallIcon,
                largeIcon: this.largeIcon,
                autoCancel: this.autoCancel,
                sound: this.sound,
                ticker: this.ticker,
                vibratePattern: this.vibratePattern,
                isRepeating: this.isRepeating,
                interval: this.interval,
                number: this.number,
                alertOnce: this.alertOnce,
                color: this.color,
                group: this.group,
                sortKey: this.sortKey
            );
        }

        /// <summary>
        /// vibratePattern is joined with commas, so { 0, 200 } prints as "0, 200", and null fields
        /// print as empty text.
        /// </summary>
        public override string ToString()
        {
            return string.Format("NotificationOptions(" +
                                 "smallIcon: {0}, " +
                                 "largeIcon: {1}, " +
                                 "autoCancel: {2}, " +
                                 "sound: {3}, " +
                                 "ticker: {4}, " +
                                 "vibratePattern: {5}, " +
                                 "isRepeating: {6}, " +
                                 "interval: {7}, " +
                                 "number: {8}, " +
                                 "alertOnce: {9}, " +
                                 "color: {10}, " +
                                 "group: {11}, " +
                                 "sortKey: {12}" +
                                 ")",
                smallIcon, largeIcon, autoCancel, sound, ticker, (vibratePattern != null) ? String.Join(", ", Array.ConvertAll<long, string>(vibratePattern, delegate(long i) { return i.ToString(); })) : null, isRepeating, interval, number, alertOnce, color, group, sortKey);
        }

        #endregion
    }
}
