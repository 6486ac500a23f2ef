/*
 * Boots the main scene as the host builds it and checks the services CityMergeServices registers.
 * Each test gets a new instance, so the constructor re-runs the boot. The tests then drive the
 * store, ads and notifications through the game's own views and buttons. The stub servers, the
 * GoogleIAB stub and the host map variable outlive a test, so Dispose puts them back. Tests ask
 * the ServiceLocator afresh each time rather than holding services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BrataRen.CityMerge;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.Notifications;
using BrataRen.CityMerge.UI;
using BrataRen.CityMerge.UI.Views;
using BrataRen.Framework.DataBinding.Core;
using BrataRen.Framework.UI;
using CityMerge.Host;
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
        /// <summary>
        /// Every product a test may buy; Dispose consumes each one so no later test's fetch
        /// restores an earlier purchase.
        /// </summary>
        static readonly string[] Skus = { "permanent_crate_2x", "permanent_mystery_chance", "permanent_crate_tier2", "permanent_crate_tier3", "permanent_crate_tier4", "mergetown_removeads" };

        readonly GameDataContext context;
        readonly UINavigationController navigation;

        /// <summary>A fresh start of the game: the main scene as the host builds it, its first frames played.</summary>
        public StoreTests()
        {
            Fresh.Servers();
            Fresh.Engine();
            // The initialised flag is static and survives between tests, so it is cleared by
            // reflection before the scene loads and the services boot again.
            typeof(CityMergeServices).GetField("isInitialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            Scenes.Register();
            EngineDriver.LoadScene(1);
            // Half a second of frames lets the services finish starting before the context and
            // navigation controller are looked up.
            EngineDriver.Run(0.5f, Scenes.FrameDelta);
            context = (GameDataContext)ContextManager.Inst["gamedata"];
            navigation = UnityEngine.Object.FindObjectOfType<MergeCityNavigationController>();
        }

        public void Dispose()
        {
            // Dispose resets GoogleIAB.paid and consumes every SKU, leaving the stub with no paid
            // state or owned product.
            GoogleIAB.paid = false;
            foreach (string sku in Skus)
                GoogleIAB.consumeProduct(sku);
            StubServers.Stop();
            // Clears the host map variable with the stub servers so the next test starts without
            // either.
            System.Environment.SetEnvironmentVariable("UNITY_HOST_MAP", null);
        }

        static T Service<T>() { return ServiceLocator.Instance.GetService<T>(); }

        /// <summary>
        /// Read through the DataProvider on each access, so asserts see the player data as it is
        /// after a purchase.
        /// </summary>
        PlayerData Player { get { return Service<DataProvider>().GetSingleData<PlayerData>(Consts.DEFAULT_PLAYER_DATA_PATH); } }

        /// <summary>Opens the currency shop, waits for the store's catalogue and taps the item's buy button.</summary>
        void BuyInCurrencyShop(string sku)
        {
            navigation.PushView("currency_shop_view");
            // One tenth of a second lets the shop view build its item list before it is searched.
            EngineDriver.Run(0.1f, Scenes.FrameDelta);
            var shop = navigation.GetRegisteredView<CurrencyShopPanelView>("currency_shop_view");
            // Matches items by the id held at each item's context path; Single throws unless
            // exactly one item sells the SKU.
            var item = shop.shopItemRoot.GetComponentsInChildren<ShopItemController>().Single(i => context.GetValue<string>(i.ContextPath + ".id") == sku);
            item.buyButton.onClick.Invoke();
            // The frames let the purchase and its receipt check finish before the caller asserts.
            EngineDriver.Run(0.3f, Scenes.FrameDelta);
        }

        [Fact]
        public void InitializeRegistersEveryServiceReady()
        {
            Assert.NotNull(Service<IDataStore>());
            Assert.False(string.IsNullOrEmpty(Service<IUserService>().GetUserID()));
            Assert.True(Service<AnalyticsService>().IsReady());
            Assert.IsType<MoPubAdapter>(Service<IAdvertising>());
            Assert.NotNull(Service<PoolProvider>());
            Assert.True(((NotificationProvider)Service<INotification>()).isReady);

            // The linked services work: the data store reaches the stackable service, the store fetches, the ads load.
            Service<StackableService>().AddStackableTime(60);
            // AddStackableTime reaches the data store: 60 s added shows up as remainingTime 60.
            Assert.Equal(60f, Service<IDataStore>().GetFloat("remainingTime", 0f));
            bool? fetched = null;
            // Fetch reports success through the first callback and each restored SKU through the
            // second; the second is ignored here.
            Service<StoreProvider>().FetchStoreItem(ok => fetched = ok, id => { });
            EngineDriver.Run(1f, Scenes.FrameDelta);
            Assert.True(fetched);
            Assert.True(CityMergeServices.GetAdManager().CanShowRewardedVideo());
            Assert.True(CityMergeServices.GetAdManager().CanShowInterstitial());
        }

        [Fact]
        public void PaidCurrencyShopPurchaseGrantsTheBoosterAndRemovesAdsButTheRefusedReceiptMarksACheater()
        {
            // GoogleIAB.paid is set before the tap; Dispose sets it back to false.
            GoogleIAB.paid = true;
            BuyInCurrencyShop("permanent_mystery_chance");

            Assert.Equal("SUCCESS", context.GetValue<string>("info.title"));
            Assert.True(Player.PurchasedMoreMysteryBooster);
            // The purchase is granted and shown as SUCCESS, yet the data store's revenue_cheater
            // flag is set as well.
            Assert.True(Service<IDataStore>().GetBool("revenue_cheater", false));

            IAdProvider ads = CityMergeServices.GetAdManager();
            ads.ShowBanner();
            ads.PrepareInterstitial();
            // After 1.2 s the removed-ads state holds: no banner is shown and no interstitial can
            // be shown.
            EngineDriver.Run(1.2f, Scenes.FrameDelta);
            Assert.False(ads.IsBannerShown());
            Assert.False(ads.CanShowInterstitial());

            // The store keeps the purchase: the next fetch restores it.
            var restored = new List<string>();
            Service<StoreProvider>().FetchStoreItem(ok => { }, restored.Add);
            EngineDriver.Run(0.1f, Scenes.FrameDelta);
            // The fetch passes exactly one restored SKU, the one bought, to the second callback.
            Assert.Equal(new[] { "permanent_mystery_chance" }, restored);
        }

        [Fact]
        public void RewardedVideoRewardsTheBoostOnlyAfterItWasShown()
        {
            // One second of frames lets the rewarded video load before CanShowRewardedVideo is
            // checked.
            EngineDriver.Run(1f, Scenes.FrameDelta);
            IAdProvider ads = CityMergeServices.GetAdManager();
            Assert.True(ads.CanShowRewardedVideo());
            navigation.PushView("double_gold_production_panel");
            var stackable = CityMergeServices.GetStackableService();
            float before = stackable.remainingTime;

            navigation.GetRegisteredView<DoubleGoldProductionPanelView>("double_gold_production_panel").doubleProductionRewardedButton.onClick.Invoke();
            // Straight after the tap the ad is still processing and remainingTime has not moved,
            // so the reward is not granted on request.
            Assert.True(ads.IsProcessing());
            Assert.Equal(before, stackable.remainingTime);

            // A single frame ends the video; only then is at least 7000 added to remainingTime.
            EngineDriver.Step(Scenes.FrameDelta);
            Assert.False(ads.IsProcessing());
            Assert.True(stackable.remainingTime >= before + 7000f);
        }

        [Fact]
        public void ASecondPauseMovesTheBoostsEndAndCancelTakesOneNotificationOff()
        {
            // The test keeps a reference to the Scheduled dictionary and checks its entries after
            // each pause.
            var scheduled = LocalNotificationAdapter.Scheduled;
            // A boost running at the pause: its end is scheduled, and a later pause moves it to the new end.
            CityMergeServices.GetStackableService().AddStackableTime(600);
            EngineDriver.SendPause(true);
            // Delays are in milliseconds: 600 s gives 600000, and the lower bound allows up to a
            // second of elapsed play.
            Assert.InRange(scheduled[NotificationIdList.DoubleCoinExpired].delay, 599000L, 600000L);
            EngineDriver.SendPause(false);
            CityMergeServices.GetStackableService().AddStackableTime(600);
            EngineDriver.SendPause(true);
            // The second 600 s stacks on the first, so the same id now holds about 1200000 ms in
            // place of the old entry.
            Assert.InRange(scheduled[NotificationIdList.DoubleCoinExpired].delay, 1198000L, 1200000L);

            // Cancel takes one notification off the schedule.
            Service<INotification>().Cancel(NotificationIdList.Day7Retention);
            Assert.False(scheduled.ContainsKey(NotificationIdList.Day7Retention));
        }
    }
}
