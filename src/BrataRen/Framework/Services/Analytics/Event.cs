/*
 * One GA record, posted as JSON to the analytics collector. EventFactory fills it from the event's
 * own values, the current session, the config's identity and device fields, and the config's
 * PayloadAdditions, evaluated when the event is made (the AB test_key and variant_key come this
 * way). The id lets the collector tell a resent event from a new one.
 */
namespace BrataRen.Framework.Services.Analytics
{
    using System;
    using System.Collections.Generic;
    using BrataRen.Framework.Services.Analytics.Lib;

    public class Event
    {
        public string id;
        public string type;
        public string name;
        public int amount;
        public long timestamp;
        public long sessionIndex;
        public long sessionTime;
        public string appId;
        public string appVersion;
        public string userId;
        public string idfa;
        public string device;
        public string os;
        public string timezone;
        public string sdkVersion;
        public string mode;
        public Dictionary<string, string> payload;
    }

    public static class EventFactory
    {
        /// <summary>
        /// session is null while the app is paused, and then the session fields stay 0. payload is
        /// null for install and login, and becomes a new dictionary holding the additions.
        /// </summary>
        public static Event CreateEvent(Session session, EventType type, Dictionary<string, string> payload, string eventName, int amount, GAConfig config)
        {
            payload = payload ?? new Dictionary<string, string>();
            foreach (var addition in config.PayloadAdditions)
                payload[addition.Key] = addition.Value();

            return new Event
            {
                id = Guid.NewGuid().ToString("N"),
                type = type.ToString(),
                name = eventName,
                amount = amount,
                timestamp = Util.GetTime(),
                sessionIndex = session != null ? session.GetIndex() : 0,
                sessionTime = session != null ? session.GetSessionTime() : 0,
                appId = config.ApplicationId,
                appVersion = config.ApplicationVersion,
                userId = config.UserUniqueId,
                idfa = config.IDFA,
                device = config.Device,
                os = config.OS,
                timezone = config.Timezone,
                sdkVersion = config.SDKVersion,
                mode = config.Mode.ToString(),
                payload = payload
            };
        }
    }
}
