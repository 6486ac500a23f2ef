// Stand-in for the Adjust Unity SDK (v4 API, namespace com.adjust.sdk): Adjust's servers cannot be reached,
// so start answers as they do for a working session: on the next frame it reports a session success with
// this device's adid (made once and kept in PlayerPrefs), and trackEvent reports an event success the same
// way, through the delegates set on the config. Nothing fails here, so the failure delegates are never called.
namespace com.adjust.sdk
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public enum AdjustEnvironment { Sandbox, Production }

    public enum AdjustLogLevel { Verbose = 1, Info = 3 }

    public class AdjustConfig
    {
        internal string sceneName = "Adjust";
        internal Action<AdjustSessionSuccess> sessionSuccess;
        internal Action<AdjustEventSuccess> eventSuccess;

        public AdjustConfig(string appToken, AdjustEnvironment environment)
        {
        }

        public void setLogLevel(AdjustLogLevel logLevel) { }

        public void setSessionSuccessDelegate(Action<AdjustSessionSuccess> callback, string sceneName = "Adjust") { sessionSuccess = callback; this.sceneName = sceneName; }

        public void setSessionFailureDelegate(Action<AdjustSessionFailure> callback, string sceneName = "Adjust") { this.sceneName = sceneName; }

        public void setEventSuccessDelegate(Action<AdjustEventSuccess> callback, string sceneName = "Adjust") { eventSuccess = callback; this.sceneName = sceneName; }

        public void setEventFailureDelegate(Action<AdjustEventFailure> callback, string sceneName = "Adjust") { this.sceneName = sceneName; }
    }

    public class AdjustEvent
    {
        public AdjustEvent(string eventToken) { }

        public void setRevenue(double amount, string currency) { }
    }

    public class AdjustSessionSuccess { public string Adid; }

    public class AdjustSessionFailure { }

    public class AdjustEventSuccess { public string Adid; }

    public class AdjustEventFailure { }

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
                callbacks.Add(() => config.eventSuccess(new AdjustEventSuccess { Adid = GetAdid() }));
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
