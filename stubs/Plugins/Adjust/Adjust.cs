// Stand-in for the Adjust Unity SDK (v4 API, namespace com.adjust.sdk): Adjust's servers cannot be reached,
// so start answers as they do for a working session: on the next frame it reports a session success with
// this device's adid (made once and kept in PlayerPrefs), and trackEvent reports an event success the same
// way, through the delegates set on the config.
namespace com.adjust.sdk
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public enum AdjustEnvironment { Sandbox, Production }

    public enum AdjustLogLevel { Verbose = 1, Debug, Info, Warn, Error, Assert, Suppress }

    public class AdjustConfig
    {
        internal readonly string appToken;
        internal readonly AdjustEnvironment environment;
        internal AdjustLogLevel logLevel = AdjustLogLevel.Info;
        internal string sceneName = "Adjust";
        internal Action<AdjustSessionSuccess> sessionSuccess;
        internal Action<AdjustSessionFailure> sessionFailure;
        internal Action<AdjustEventSuccess> eventSuccess;
        internal Action<AdjustEventFailure> eventFailure;

        public AdjustConfig(string appToken, AdjustEnvironment environment)
        {
            this.appToken = appToken;
            this.environment = environment;
        }

        public void setLogLevel(AdjustLogLevel logLevel) { this.logLevel = logLevel; }

        public void setSessionSuccessDelegate(Action<AdjustSessionSuccess> callback, string sceneName = "Adjust") { sessionSuccess = callback; this.sceneName = sceneName; }

        public void setSessionFailureDelegate(Action<AdjustSessionFailure> callback, string sceneName = "Adjust") { sessionFailure = callback; this.sceneName = sceneName; }

        public void setEventSuccessDelegate(Action<AdjustEventSuccess> callback, string sceneName = "Adjust") { eventSuccess = callback; this.sceneName = sceneName; }

        public void setEventFailureDelegate(Action<AdjustEventFailure> callback, string sceneName = "Adjust") { eventFailure = callback; this.sceneName = sceneName; }
    }

    public class AdjustEvent
    {
        public readonly string eventToken;
        public double? revenue;
        public string currency;

        public AdjustEvent(string eventToken) { this.eventToken = eventToken; }

        public void setRevenue(double amount, string currency)
        {
            revenue = amount;
            this.currency = currency;
        }
    }

    public class AdjustSessionSuccess { public string Adid; }

    public class AdjustSessionFailure { public string Adid; }

    public class AdjustEventSuccess { public string Adid; public string EventToken; }

    public class AdjustEventFailure { public string Adid; public string EventToken; }

    /// <summary>Lives on the GameObject named by the config's sceneName and delivers the callbacks in its Update.</summary>
    public class Adjust : MonoBehaviour
    {
        const string ADID_KEY = "adjust_adid";
        static AdjustConfig config;
        static Adjust instance;
        static readonly List<Action> callbacks = new List<Action>();

        public static void start(AdjustConfig adjustConfig)
        {
            config = adjustConfig;
            if (instance == null)
            {
                var host = new GameObject(adjustConfig.sceneName);
                DontDestroyOnLoad(host);
                instance = host.AddComponent<Adjust>();
            }
            if (config.sessionSuccess != null)
                callbacks.Add(() => config.sessionSuccess(new AdjustSessionSuccess { Adid = GetAdid() }));
        }

        public static void trackEvent(AdjustEvent adjustEvent)
        {
            if (config != null && config.eventSuccess != null)
                callbacks.Add(() => config.eventSuccess(new AdjustEventSuccess { Adid = GetAdid(), EventToken = adjustEvent.eventToken }));
        }

        static string GetAdid()
        {
            if (!PlayerPrefs.HasKey(ADID_KEY))
                PlayerPrefs.SetString(ADID_KEY, Guid.NewGuid().ToString("N"));
            return PlayerPrefs.GetString(ADID_KEY);
        }

        void Update()
        {
            Action[] due = callbacks.ToArray();
            callbacks.Clear();
            foreach (Action callback in due)
                callback();
        }
    }
}
