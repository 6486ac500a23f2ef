/*
 * Drives the shop purchases, settings, saving, notifications, analytics and debug options of a
 * started game, each body in a new Process. Bodies act through Play's clicks and taps, then read
 * results from player data, the data-binding context, the IDataStore and the files saved under the
 * persistent data path. Process reloads only its own listed assemblies and shares the System ones.
 * That is why the save and analytics bodies can hand a double[] or a string back as the same type.
 * The analytics test also reads the events its stub servers received.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrataRen.CityMerge;
using BrataRen.CityMerge.Audio;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.Notifications;
using BrataRen.CityMerge.UI;
using BrataRen.CityMerge.UI.Views;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.ConfigABTest;
using BrataRen.Framework.Notification;
using BrataRen.Framework.Notification.Adapter;
using BrataRen.Framework.Services.Store;
using BrataRen.Framework.Services.UserService;
using CityMerge.Servers;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static CityMerge.Tests.Play;

namespace CityMerge.Tests
{
    /// <summary>The shop, settings, saving, analytics, notifications and debug options, each from the started program.</summary>
    [Collection("engine")]
    public class ServiceJobTests
    {
        static PlayerData Player { get { return Play.Data.GetSingleData<PlayerData>(Consts.DEFAULT_PLAYER_DATA_PATH); } }

        /// <summary>
        /// True if any of the four purchasable perks is held: drop increase, more mystery, a crate
        /// tier above Normal or removed ads.
        /// </summary>
        static bool OwnsAnything()
        {
            return Play.Data.HasPurchasedDropIncrease() || Play.Data.HasPurchasedMoreMystery() || Player.BetterCrateType != BetterCrateType.Normal || Play.Data.IsRemoveAds();
        }

        /// <summary>Opens the crates on the grid, a few crate drops long, so buildings earn gold and experience.</summary>
        static void OpenCrates(int drops)
        {
            // Ten seconds of play per round rather than crateSpawnTime, then every crate on the
            // grid is tapped open.
            for (int i = 0; i < drops; i++)
            {
                Play.Run(10f);
                foreach (var crate in Crates())
                    Play.Tap(crate);
            }
        }

        static void CurrencyShopBody()
        {
            Play.Start();
            Assert.False(OwnsAnything());

            // GoogleIAB.paid is left as this process loaded it, while the analytics body sets it
            // to true before buying.
            Play.Click(Navigation.dropIncreaseButton);
            var shop = Play.View<CurrencyShopPanelView>();
            // The item is matched by the id bound in the data-binding context; Single fails if
            // none or several carry it.
            var item = shop.shopItemRoot.GetComponentsInChildren<ShopItemController>().Single(i => Context.GetValue<string>(i.ContextPath + ".id") == "permanent_crate_tier2");
            Play.Click(item.buyButton);

            Assert.Equal("Purchase Failed!", Context.GetValue<string>("info.title"));
            Assert.NotNull(Play.View<InfoPanelView>());
            Assert.False(OwnsAnything());
            Assert.False(Play.DataStore.GetBool("revenue_cheater", false));
        }

        [Fact]
        public void UnpaidCurrencyShopPurchaseFailsWithItsMessageAndTheStartsRestoreGrantsNothing()
        {
            Process.RunFresh(typeof(ServiceJobTests), nameof(CurrencyShopBody));
        }

        static void SettingsBody()
        {
            Play.Start();
            Play.Click(Navigation.settingsButton);
            var settings = Play.View<SettingsView>();
            // The first AudioSource found must be the music player, and it must be playing before
            // any toggle.
            var music = Play.View<AudioSource>();
            Assert.Equal("AudioPlayer", music.gameObject.name);
            Assert.True(music.isPlaying);
            Assert.False(AudioController.Inst.IsMuted());

            Play.Click(settings.SoundToggler);
            Play.Click(settings.MusicToggler);
            settings.localNotificationsToggle.onValueChanged.Invoke(false);

            Assert.True(AudioController.Inst.IsMuted());
            Assert.False(music.isPlaying);
            Assert.False(Player.AudioEnabled || Player.MusicEnabled || Player.LocalNotifications);
            Assert.False(Context.GetValue<bool>("settings.notifications"));
            string saved = File.ReadAllText(Path.Combine(Application.persistentDataPath, "Data", "defaultPlayerData.json"));
            // Spaces are removed so the checks hold whatever the JSON's formatting.
            Assert.Contains("\"AudioEnabled\":false", saved.Replace(" ", ""));
            Assert.Contains("\"MusicEnabled\":false", saved.Replace(" ", ""));
        }

        [Fact]
        public void SettingsTogglesReachAudioAndPlayerData()
        {
            Process.RunFresh(typeof(ServiceJobTests), nameof(SettingsBody));
        }

        /// <summary>Plays, switches town once (a store flag kept only in memory until saved), then is paused; gives the experience and gold.</summary>
        static double[] PlayAndPause()
        {
            Play.Start();
            OpenCrates(5);
            // Switching town sets FirstChangedWorld in the store, and the pause that follows must
            // write it out for the next process to read.
            Play.Click(Navigation.changeSunsetWorldButton);
            Assert.True(Play.DataStore.GetBool("FirstChangedWorld", false));
            EngineDriver.SendPause(true);
            return new double[] { Player.GetExperience(WorldType.First), Play.Data.GetPlayerSoftCurrency(WorldType.First) };
        }

        static void CheckRestored(double[] saved)
        {
            Play.Start();
            Assert.True(saved[0] > 0 && saved[1] > 0);
            Assert.Equal(saved[0], Player.GetExperience(WorldType.First));
            // The HUD binding holds experience as an int, so the saved double is truncated before
            // comparing.
            Assert.Equal((int)saved[0], Context.GetValue<int>("hud.xp.First"));
            // Gold is only checked not to have dropped below the saved amount.
            Assert.True(Play.Data.GetPlayerSoftCurrency(WorldType.First) >= saved[1]);
            Assert.True(Play.DataStore.GetBool("FirstChangedWorld", false));
        }

        [Fact]
        public void APauseSavesPlayerDataAndTheStoreAndALaterStartRestoresThem()
        {
            // One fresh engine for both processes, so the second start reads the files the first
            // one saved.
            Fresh.Engine();
            var saved = new Process().Run(typeof(ServiceJobTests), nameof(PlayAndPause));
            new Process().Run(typeof(ServiceJobTests), nameof(CheckRestored), saved);
        }

        static string AnalyticsNotificationsAndDebugBody()
        {
            Play.Start();
            Play.Click(Navigation.settingsButton);
            Play.Click(Play.View<SettingsView>().SoundToggler);

            EngineDriver.SendPause(true);
            var scheduled = LocalNotificationAdapter.Scheduled;
            // Pausing schedules exactly the notifications with ids 1 to 4. Taken as milliseconds,
            // 86,400,000 is one day and 7,200,000 is two hours.
            Assert.Equal(new[] { 1, 2, 3, 4 }, scheduled.Keys.OrderBy(id => id));
            Assert.Equal(86400000L, scheduled[NotificationIdList.Day1Retention].delay);
            Assert.Equal(7 * 86400000L, scheduled[NotificationIdList.Day7Retention].delay);
            Assert.Equal(7200000L, scheduled[NotificationIdList.MaxGoldAway].delay);
            int emptyCells = Play.Grid(WorldType.First).GetNumEmptyCells() + Play.Grid(WorldType.Second).GetNumEmptyCells();
            // The land-full delay is 10,000 per empty cell over both towns: 3 empty cells in the
            // first and 2 in the second give 50,000.
            Assert.Equal(emptyCells * 10000L, scheduled[NotificationIdList.LandFull].delay);
            Play.Service<INotification>().Cancel(NotificationIdList.LandFull);
            Assert.False(scheduled.ContainsKey(NotificationIdList.LandFull));
            EngineDriver.SendPause(false);

            // The debug panel lists SROptions' public methods and invokes the one tapped on its instance.
            var options = new SROptions();
            System.Action<string> tap = name => typeof(SROptions).GetMethod(name).Invoke(options, null);
            double gold = Play.Data.GetPlayerSoftCurrency(WorldType.First);
            tap("Add1000SoftCurrency");
            tap("showRewarded");
            Play.Run(0.5f);
            // The two options together must add 2,000 gold within half a second.
            Assert.Equal(gold + 2000, Play.Data.GetPlayerSoftCurrency(WorldType.First));
            int level = Play.Data.GetRealPlayerLevel(WorldType.First);
            tap("UnlockNextLandTier");
            Assert.Equal(level + 1, Play.Data.GetRealPlayerLevel(WorldType.First));
            Assert.Equal(Player.GetExperience(WorldType.First), Context.GetValue<int>("hud.xp.First"));

            // The five SKUs are bought with paid set. After ForceConsumeAll, the store fetch must
            // report no owned item through its second callback.
            Prime31.GoogleIAB.paid = true;
            foreach (var sku in new[] { "permanent_crate_2x", "permanent_crate_tier2", "permanent_crate_tier3", "permanent_crate_tier4", "mergetown_removeads" })
                Prime31.GoogleIAB.purchaseProduct(sku);
            tap("ForceConsumeAll");
            var owned = new List<string>();
            Play.Service<StoreProvider>().FetchStoreItem(ok => { }, owned.Add);
            Play.Run(0.5f);
            Assert.Empty(owned);

            // The three ids are joined by spaces for the calling test to split, which relies on
            // none of them containing a space.
            return Play.Service<IUserService>().GetUserID() + " " + ConfigABTestUtil.GetABTestKey() + " " + ConfigABTestUtil.GetABTestVariantKey();
        }

        [Fact]
        public void AnalyticsReachTheCollectorAPauseSchedulesNotificationsAndDebugOptionsDoWhatTheySay()
        {
            Fresh.Servers();
            try
            {
                var ids = ((string)Process.RunFresh(typeof(ServiceJobTests), nameof(AnalyticsNotificationsAndDebugBody))).Split(' ');
                // Only events carrying this run's user id count, so each asserted type must appear
                // once for this player.
                var events = StubServers.Received().Select(JObject.Parse).Where(e => (string)e["userId"] == ids[0]).ToList();
                Assert.Single(events, e => (string)e["type"] == "INSTALL");
                Assert.Single(events, e => (string)e["type"] == "LOGIN");
                var sound = Assert.Single(events, e => (string)e["name"] == "ui" && (string)e["payload"]["type"] == "sound_off");
                Assert.False(string.IsNullOrEmpty(ids[1]));
                // The sound_off event must carry the same A/B test key and variant key that the
                // game reported.
                Assert.Equal(ids[1], (string)sound["payload"]["test_key"]);
                Assert.Equal(ids[2], (string)sound["payload"]["variant_key"]);
            }
            finally
            {
                StubServers.Stop();
                // Cleared so later tests in this process start without it.
                System.Environment.SetEnvironmentVariable("UNITY_HOST_MAP", null);
            }
        }
    }
}
