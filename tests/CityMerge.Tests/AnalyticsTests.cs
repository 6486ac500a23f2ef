using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BrataRen.CityMerge;
using BrataRen.Framework.ConfigABTest;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.Services.Analytics.Lib.File;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.Services.UserService;
using CityMerge.Servers;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace CityMerge.Tests
{
    /// <summary>The analytics service as CityMergeServices boots it, against the stand-in servers hosted here.</summary>
    [Collection("engine")]
    public class AnalyticsTests : IDisposable
    {
        public AnalyticsTests()
        {
            Fresh.Servers();
        }

        public void Dispose()
        {
            StubServers.Stop();
            System.Environment.SetEnvironmentVariable("UNITY_HOST_MAP", null);
        }

        /// <summary>One start of the app: statics as in a new process, the services booted and the AB provider made as CityMergeServices does.</summary>
        static AnalyticsService Launch()
        {
            EngineDriver.Reset();
            // Both statics would otherwise carry over from the previous Launch in this process.
            // _analytics is set to null, and GAnalytics gets a new storage object named as the
            // app's store.
            typeof(GA).GetField("_analytics", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(GAnalytics).GetField("m_storage", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new DictionaryFile("gram_analytics_store"));
            ContextInitializer.Initialize();
            IDataStore db = new MultiBackendDatabase(new PlayerPrefsDB(encrypt: false));
            var user = new UserProvider();
            user.RegisterProvider(db);
            var analytics = new AnalyticsService();
            ServiceLocator.Boot(new Dictionary<Type, IProvider> { { typeof(IDataStore), db }, { typeof(IUserService), user }, { typeof(AnalyticsService), analytics } });
            new ConfigABTestProvider(new ConfigABTestConfig { requestType = RequestType.ABTEST_ONLY, configEP = string.Empty, abtestEP = "https://ab.abtest.example",
                appVersion = VersionManager.APP_VERSION, appId = "YOUR_APPLICATION_ID", platformId = "android" }, user, db, null, null);
            EngineDriver.Run(0.5f, 0.1f);
            return analytics;
        }

        static List<JObject> Received(string userId)
        {
            // Each received body is parsed as JSON and filtered by userId, so events from other
            // users are not counted.
            return StubServers.Received().Select(JObject.Parse).Where(e => (string)e["userId"] == userId).ToList();
        }

        static string UserId() { return ServiceLocator.Instance.GetService<IUserService>().GetUserID(); }

        [Fact]
        public void EventsKeptWhileTheCollectorIsOffAreDeliveredOnceAtTheNextStart()
        {
            string data = Fresh.Engine();
            StubServers.CollectorOn = false;
            AnalyticsService analytics = Launch();
            analytics.TrackEvent("offline_event");
            EngineDriver.Run(0.5f, 0.1f);
            EngineDriver.SendQuit();
            string user = UserId();
            // Each buffer line is one JSON event. Its id is kept so it can be matched against
            // deliveries after the collector comes back.
            string[] kept = File.ReadAllLines(Path.Combine(data, "gram_analytics_buffer")).Select(l => (string)JObject.Parse(l)["id"]).ToArray();
            Assert.Equal(3, kept.Length);
            Assert.Empty(Received(user));

            StubServers.CollectorOn = true;
            Launch();
            EngineDriver.Run(0.5f, 0.1f);

            List<JObject> events = Received(user);
            // Assert.Single fails on duplicates, so each kept event must arrive exactly once, not
            // once per retry.
            Assert.All(kept, id => Assert.Single(events, e => (string)e["id"] == id));
            Assert.Single(events, e => (string)e["name"] == "offline_event");
            // The buffer file is emptied once its events have been delivered.
            Assert.Empty(File.ReadAllLines(Path.Combine(data, "gram_analytics_buffer")));
        }

        [Fact]
        public void AttributionIsSentOnceAcrossStarts()
        {
            Fresh.Engine();
            Launch();
            EngineDriver.SendQuit();
            Launch();
            EngineDriver.Run(0.5f, 0.1f);

            // The mapping event is sent on the first Launch. Assert.Single across both launches
            // shows that the second Launch does not send it again.
            JObject mapping = Assert.Single(Received(UserId()), e => (string)e["name"] == "id_mapping");
            Assert.False(string.IsNullOrEmpty((string)mapping["payload"]["adid"]));
        }
    }
}
