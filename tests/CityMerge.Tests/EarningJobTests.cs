using System;
using System.Linq;
using BrataRen.CityMerge;
using BrataRen.CityMerge.Controllers;
using BrataRen.CityMerge.UI.Views;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.UI;
using Entitas;
using UnityEngine;
using Xunit;
using static CityMerge.Tests.Play;

namespace CityMerge.Tests
{
    /// <summary>
    /// Gold, offline earnings, the rewarded boosters and the panels they open, played from the host's
    /// scenes: crates opened by a tap, panels through their buttons, offline time by a pause and a
    /// second start with the saved quit time an hour back.
    /// </summary>
    [Collection("engine")]
    public class EarningJobTests
    {
        static double Gold { get { return Play.Data.GetPlayerSoftCurrency(WorldType.First); } }

        /// <summary>Waits for the first crate to drop and opens it with a tap; gives the building.</summary>
        static Entity OpenFirstCrate()
        {
            Play.Run(11f);
            var crate = Crates()[0];
            Play.Tap(crate);
            return Play.Grid().GetEntity(crate.grid.gridPosition);
        }

        /// <summary>The saved quit time set an hour back, then the start.</summary>
        static void StartAnHourAfterQuitting()
        {
            new PlayerPrefsDB(encrypt: false).SetString(BackgroundSpawnController.QUIT_TIME_KEY, DateTime.Now.AddHours(-1).ToBinary().ToString());
            Play.Start();
        }

        static bool Shown<T>() where T : UIView { return Play.View<T>() != null; }

        static double EarnThenPause()
        {
            Play.Start();
            var building = OpenFirstCrate();
            double rate = SoftCurrencyGenFactory.Instance.GetsoftCurrencyGen(building, WorldType.First);
            Play.Run(2 * building.softCurrencyGenerator.softCurrencyGenPeriod + 0.5f);
            Assert.Equal(2 * rate, Gold);
            EngineDriver.SendPause(true);
            return Gold;
        }

        static void ComeBackAnHourLater(double gold)
        {
            StartAnHourAfterQuitting();
            var building = OnGrid().Single(e => !e.hasCrate);
            double offline = (long)((int)(3600 / building.softCurrencyGenerator.softCurrencyGenPeriod)
                * SoftCurrencyGenFactory.Instance.GetsoftCurrencyGen(building, WorldType.First) * 0.1f);
            Assert.Equal(gold + offline, Gold);
            Assert.Equal(0, Play.Grid().GetNumEmptyCells());
            // the restored building keeps its saved id and the crates take the lowest free ones
            var ids = OnGrid().Concat(OnGrid(WorldType.Second)).Select(e => e.view.entityId).OrderBy(id => id);
            Assert.Equal(Enumerable.Range(0, ids.Count()), ids);
            Assert.True(Shown<AccumulatedCurrencyPanelView>());
            Assert.Equal("You earned : " + offline, Context.GetValue<string>("accumulated.earned"));

            Play.Click(Play.View<AccumulatedCurrencyPanelView>().doubleOfflineGainRewardedButton);
            Assert.Equal(gold + 2 * offline, Gold);
            Assert.False(Shown<AccumulatedCurrencyPanelView>());
            Assert.True(Shown<DoubledPanelView>());
        }

        [Fact]
        public void BuildingsEarnGoldAndAnHourAwayBringsGoldAndCratesDoubledByAnAd()
        {
            Fresh.Engine();
            var gold = new Process().Run(typeof(EarningJobTests), nameof(EarnThenPause));
            new Process().Run(typeof(EarningJobTests), nameof(ComeBackAnHourLater), gold);
        }

        static void WatchBothBoosters()
        {
            Play.Start();
            var building = OpenFirstCrate();
            Play.Run(60f); // a minute without a boost, which the boost's timer must not lose
            Play.Click(Navigation.doubleGoldButton);
            Play.Click(Play.View<DoubleGoldProductionPanelView>().doubleProductionRewardedButton);
            Assert.InRange(Context.GetValue<int>("doubleGold.remaining"), 7498, 7500);
            Play.Run(building.softCurrencyGenerator.nextSoftCurrGenTime - Time.time + 0.1f);
            double gold = Gold;
            Play.Run(2 * building.softCurrencyGenerator.softCurrencyGenPeriod);
            Assert.Equal(gold + 4 * SoftCurrencyGenFactory.Instance.GetsoftCurrencyGen(building, WorldType.First), Gold);

            Play.Data.GainExperience(110, WorldType.First); // level 8 opens Sunset
            Play.Click(Navigation.changeSunsetWorldButton);
            Play.Click(Navigation.sunsetCrateTimerRewardedButton);
            Play.Click(Play.View<FasterCratesPanelView>().fasterCratesRewardedButton);
            Assert.False(Shown<FasterCratesPanelView>());
            int crates = Crates(WorldType.Second).Count, doubleGoldLeft = Context.GetValue<int>("doubleGold.remaining");
            Play.Run(20f);
            Assert.InRange(Crates(WorldType.Second).Count - crates, 3, 4);
            Assert.InRange(Context.GetValue<float>("fasterCrates.remaining"), 279, 281);
            Assert.InRange(Context.GetValue<int>("doubleGold.remaining"), doubleGoldLeft - 21, doubleGoldLeft - 19);
        }

        [Fact]
        public void RewardedAdsDoubleGoldAndHalveSunsetCrateTimeWhileTheirTimersRun()
        {
            Process.RunFresh(typeof(EarningJobTests), nameof(WatchBothBoosters));
        }

        static void ClosePanels()
        {
            MoPub.noFill = true;
            Play.Start();
            Play.Click(Navigation.doubleGoldButton);
            Play.Click(Play.View<DoubleGoldProductionPanelView>().closeButton);
            Assert.False(Shown<DoubleGoldProductionPanelView>());

            Play.Click(Navigation.doubleGoldButton);
            Play.Click(Play.View<DoubleGoldProductionPanelView>().doubleProductionRewardedButton);
            Play.Run(5f);
            Assert.True(Shown<ErrorPanelView>());
            Play.Click(Play.View<ErrorPanelView>().closeButton);
            Assert.False(Shown<ErrorPanelView>());
            Assert.True(Shown<DoubleGoldProductionPanelView>());
            Play.Tap(new Vector3(0, -20, 0));
            Play.Run(1f);
            Assert.False(Shown<DoubleGoldProductionPanelView>());
        }

        [Fact]
        public void PanelsCloseByTheirButtonOrATapOutsideAndNoVideoShowsTheErrorPanel()
        {
            Process.RunFresh(typeof(EarningJobTests), nameof(ClosePanels));
        }

        /// <summary>A start an hour after quitting (the first fills both towns' free cells with crates), then experience and a pause.</summary>
        static void AnHourAway(int greenlandCrates, int experience)
        {
            StartAnHourAfterQuitting();
            Assert.Equal(greenlandCrates, Crates().Count);
            Play.Data.GainExperience(experience, WorldType.First);
            EngineDriver.SendPause(true);
        }

        [Fact]
        public void OfflineCratesFillGreenlandUpToItsOwnLimitWhateverTheCratesInSunset()
        {
            Fresh.Engine();
            // Nine cells open at first, both towns fill; level 3 opens twelve more, and Greenland fills up to its maxCrates (10).
            new Process().Run(typeof(EarningJobTests), nameof(AnHourAway), 9, 10);
            new Process().Run(typeof(EarningJobTests), nameof(AnHourAway), 10, 0);
        }
    }
}
