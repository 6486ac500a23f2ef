using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using BrataRen.CityMerge;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.Notifications;
using BrataRen.DungeonRaiders.Shopping;
using BrataRen.Framework.Notification;
using BrataRen.Framework.Notification.Adapter;
using BrataRen.Framework.Pooling;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Advertising;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.Services.Store;
using BrataRen.Framework.Services.UserService;
using CityMerge.Servers;
using Prime31;
using UnityEngine;
using Xunit;

namespace CityMerge.Tests
{
    /// <summary>Store, receipt verification, ads and notifications as CityMergeServices boots them.</summary>
    [Collection("engine")]
    public class StoreTests : IDisposable
    {
        static readonly string[] Skus = { "permanent_crate_2x", "permanent_mystery_chance", "permanent_crate_tier2", "permanent_crate_tier3", "permanent_crate_tier4", "mergetown_removeads" };

        public StoreTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            StubServers.Start(port);
            System.Environment.SetEnvironmentVariable("UNITY_HOST_MAP", "verification.example=http://127.0.0.1:" + port);
            Fresh.Engine();
            typeof(CityMergeServices).GetField("isInitialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            CityMergeServices.Initialize();
        }

        public void Dispose()
        {
            GoogleIAB.paid = false;
            foreach (string sku in Skus)
                GoogleIAB.consumeProduct(sku);
            StubServers.Stop();
            System.Environment.SetEnvironmentVariable("UNITY_HOST_MAP", null);
        }

        static T Service<T>() { return ServiceLocator.Instance.GetService<T>(); }

        [Fact]
        public void InitializeRegistersEveryServiceReady()
        {
            Assert.NotNull(Service<IDataStore>());
            Assert.False(string.IsNullOrEmpty(Service<IUserService>().GetUserID()));
            Assert.True(Service<AnalyticsService>().IsReady());
            Assert.IsType<MoPubAdapter>(Service<IAdvertising>());
            Assert.NotNull(Service<PoolProvider>());
            Assert.True(((NotificationProvider)Service<INotification>()).isReady);
            Assert.NotNull(Service<IAdProvider>());

            // The linked services work: the data store reaches the data and stackable services, the store fetches.
            Service<DataProvider>().AddSoftCurrency(10, BrataRen.CityMerge.WorldArea.WorldType.First);
            Service<StackableService>().AddStackableTime(60);
            Assert.Equal(60f, Service<IDataStore>().GetFloat("remainingTime", 0f));
            bool? fetched = null;
            Service<StoreProvider>().FetchStoreItem(ok => fetched = ok, id => { });
            EngineDriver.Run(0.1f, 0.05f);
            Assert.True(fetched);
        }

        [Fact]
        public void UnpaidPurchaseFailsBeforeAnyGrantAndPaidOneIsOwnedButRefusedByTheVerifier()
        {
            var store = Service<StoreProvider>();
            var restored = new List<string>();
            store.FetchStoreItem(ok => { }, restored.Add);
            EngineDriver.Run(0.1f, 0.05f);
            Assert.Empty(restored);
            Assert.Equal("$2.99", store.GetStoreItemWithID("permanent_mystery_chance").priceText);

            StoreError error = null;
            bool confirmed = false, completed = false;
            store.PurchaseStoreItemWithID("permanent_mystery_chance", item => confirmed = true, e => error = e, (item, tx) => completed = true);
            EngineDriver.Run(0.1f, 0.05f);
            Assert.NotNull(error);
            Assert.False(confirmed);
            Assert.False(completed);

            GoogleIAB.paid = true;
            StoreItemData bought = null;
            string transaction = null;
            store.PurchaseStoreItemWithID("permanent_mystery_chance", item => true, e => error = e, (item, tx) => { bought = item; transaction = tx; });
            EngineDriver.Run(0.1f, 0.05f);
            Assert.Equal("permanent_mystery_chance", bought.id);
            Assert.Equal(299, bought.tierPrice);

            bool? verified = null;
            new PurchaseVerifier().VerifyPurchase(bought, transaction, ok => verified = ok);
            EngineDriver.Run(0.2f, 0.05f);
            Assert.False(verified);

            store.FetchStoreItem(ok => { }, restored.Add);
            EngineDriver.Run(0.1f, 0.05f);
            Assert.Equal(new[] { "permanent_mystery_chance" }, restored);
        }

        [Fact]
        public void RewardedVideoCallsBackOnlyAfterItWasShownToTheEnd()
        {
            IAdProvider ads = CityMergeServices.GetAdManager();
            int rewards = 0, loads = 0;
            ads.PrepareRewardedVideo();
            ads.ShowRewardedVideo(() => rewards++);
            ads.LoadVideoEventHandler += () => { loads++; ads.RemoveLoadVideoEventHandler(); };
            EngineDriver.Run(0.5f, 0.05f);
            Assert.False(ads.CanShowRewardedVideo());
            EngineDriver.Run(0.6f, 0.05f);
            Assert.Equal(1, loads);
            Assert.False(ads.HasLoadVideoEventHandler());
            Assert.Equal(0, rewards);

            ads.ShowRewardedVideo(() => rewards++);
            Assert.True(ads.IsProcessing());
            Assert.Equal(0, rewards);
            EngineDriver.Step(0.05f);
            Assert.Equal(1, rewards);
            Assert.False(ads.IsProcessing());
            Assert.False(ads.CanShowRewardedVideo());
        }

        [Fact]
        public void RemoveAdsWithholdsBannerAndInterstitialButNotRewardedVideo()
        {
            IAdProvider ads = CityMergeServices.GetAdManager();
            ads.ShowBanner();
            Assert.True(ads.IsBannerShown());
            ads.HideBanner();

            Service<DataProvider>().EnableRemoveAds();
            ads.ShowBanner();
            ads.PrepareInterstitial();
            ads.PrepareRewardedVideo();
            EngineDriver.Run(1.2f, 0.05f);
            Assert.False(ads.IsBannerShown());
            Assert.False(ads.CanShowInterstitial());
            Assert.True(ads.CanShowRewardedVideo());
        }

        [Fact]
        public void CancelUnschedulesAndCancelAllLetsEntriesComeBackWithNewDelays()
        {
            var notifications = Service<INotification>();
            notifications.CancelAll();
            notifications.Add(new NotificationData(NotificationIdList.Day1Retention, "Merge Town!", "day 1", 1000));
            notifications.Add(new NotificationData(NotificationIdList.LandFull, "Merge Town!", "land", 2000));
            notifications.Notify(NotificationIdList.Day1Retention);
            notifications.Notify(NotificationIdList.LandFull);
            notifications.Cancel(NotificationIdList.Day1Retention);
            Assert.Equal(new[] { NotificationIdList.LandFull }, LocalNotificationAdapter.Scheduled.Keys.ToArray());

            notifications.CancelAll();
            Assert.False(notifications.HasNotificationWithId(NotificationIdList.LandFull));
            notifications.Add(new NotificationData(NotificationIdList.LandFull, "Merge Town!", "land", 5000));
            notifications.Notify(NotificationIdList.LandFull);
            Assert.Equal(5000, LocalNotificationAdapter.Scheduled[NotificationIdList.LandFull].delay);
        }
    }
}
