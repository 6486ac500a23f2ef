/*
 * Plays the game from the start in fresh processes to check the merge achievement and the second
 * town. Merge opens dropped crates first, then merges any two buildings of equal level, and
 * otherwise waits one crate-spawn interval. The achievement body claims the achievement from its
 * panel and checks the reward and the next tier. The second-town body brings experience to the
 * unlock level and switches worlds both ways. It checks camera, music, interstitial state and the
 * town-switch bonus. Each body ends by asserting that the engine logged no exceptions.
 */
using System.Linq;
using BrataRen.CityMerge;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.UI.Views;
using BrataRen.CityMerge.WorldArea;
using Entitas;
using Game.Scripts.Controllers.GAchievement;
using Game.Scripts.Data.GAchievement;
using UnityEngine;
using Xunit;
using static CityMerge.Tests.Play;

namespace CityMerge.Tests
{
    /// <summary>
    /// The achievements and the second town, played from the start: merges earn an achievement that
    /// the panel claims, and level 8 opens Sunset, which the world buttons switch to and back.
    /// </summary>
    [Collection("engine")]
    public class TownJobTests
    {
        /// <summary>Opens the crates that drop and merges equal buildings until the given number of merges is done.</summary>
        static void Merge(int merges)
        {
            // The crate spawn interval read from game config is how long to wait when nothing can
            // be opened or merged.
            float crateSpawnTime = Play.Data.GetSingleData<GameConfig>("Data/gameConfig").crateSpawnTime;
            while (merges > 0)
            {
                var crate = OnGrid().FirstOrDefault(e => e.hasCrate);
                // Groups the non-crate entities on the grid by building level and takes the first
                // level with at least two buildings.
                var pair = OnGrid().Where(e => !e.hasCrate).GroupBy(e => e.building.level).FirstOrDefault(g => g.Count() > 1);
                if (crate != null)
                {
                    Play.Tap(crate);
                    Play.Run(1f);
                }
                else if (pair != null)
                {
                    // Dragging the first of the pair onto the last's grid cell counts as one
                    // merge; a crate tap counts as none.
                    Play.Drag(pair.First(), pair.Last().grid.gridPosition);
                    merges--;
                }
                else
                {
                    Play.Run(crateSpawnTime);
                }
            }
        }

        static void AchievementBody()
        {
            Play.Start();
            // Nine merges leave the achievement Active; the tenth turns it to Claim.
            Merge(9);
            var merge = AchievementManager.Instance.GetAchievement(AchievementType.Merge, WorldType.First);
            Assert.Equal(AchievementState.Active, merge.State);
            Merge(1);
            Assert.Equal(AchievementState.Claim, merge.State);

            Play.Click(Navigation.achievementsButton);
            var panel = Play.View<AchievementPanelView>();
            var item = panel.achievementItems.Single(i => Context.GetValue<string>(i.ContextPath + ".displayName") == merge.Achievement.Name);
            double gold = Play.Data.GetPlayerSoftCurrency(WorldType.First);
            // The reward is the achievement's Reward times the raw currency per second, e.g. 30 ×
            // 2.5 = 75 gold.
            double reward = merge.Achievement.Reward * AchievementManager.Instance.GetRawCurrencyPerSecond();
            Assert.True(reward > 0);
            item.claimButton.onClick.Invoke();
            // Gold is compared to six decimal places after the claim.
            Assert.Equal(gold + reward, Play.Data.GetPlayerSoftCurrency(WorldType.First), 6);
            var next = AchievementManager.Instance.GetAchievement(AchievementType.Merge, WorldType.First);
            Assert.Equal(new[] { merge.Achievement.Id }, next.Achievement.Prerequisites);
            Assert.Equal(AchievementState.Active, next.State);
            // The next tier's progress starts at 10, the merges done so far, and it names the
            // claimed tier as its only prerequisite.
            Assert.Equal(10, next.Value);
            // The same list item is rebound and now shows the next tier's name.
            Assert.Equal(next.Achievement.Name, Context.GetValue<string>(item.ContextPath + ".displayName"));
            Assert.Empty(EngineDriver.Exceptions);
        }

        [Fact]
        public void MergesEarnAnAchievementWhoseClaimPaysTheRewardAndOpensTheNextTier()
        {
            // The body is static and passed by type and method name so Process.RunFresh can run
            // it.
            Process.RunFresh(typeof(TownJobTests), nameof(AchievementBody));
        }

        static void SecondTownBody()
        {
            Play.Start();
            Merge(1);
            var player = Play.Data.GetSingleData<PlayerData>("Data/defaultPlayerData");
            Assert.False(Context.GetValue<bool>("buttons.sunsetUnlocked"));
            // Adds exactly the requirement for WorldActivationLevel - 1 minus the current
            // experience, so total experience lands on that requirement.
            Play.Data.GainExperience(Play.Data.GetExperienceRequired(World.WorldActivationLevel - 1, WorldType.First) - player.GetExperience(WorldType.First), WorldType.First);
            // One second of frames lets the unlock reach the context and the info panel.
            Play.Run(1f);
            Assert.True(Context.GetValue<bool>("buttons.sunsetUnlocked"));
            Assert.Equal("SUNSET TOWN\nUNLOCKED!", Context.GetValue<string>("info.text"));
            // The info panel is closed before the world buttons are clicked.
            Play.Click(Play.View<InfoPanelView>().closeButton);

            // The one AudioSource is found before the switch; the asserts then check its clip on
            // each switch.
            var music = UnityEngine.Object.FindObjectOfType<AudioSource>();
            Play.Click(Navigation.changeSunsetWorldButton);
            Assert.Equal(WorldType.Second, World.ActiveWorld);
            // The camera's x must match the stored position of each world to three decimal places.
            Assert.Equal(Play.Data.GetCameraXPosition(WorldType.Second), Camera.main.transform.position.x, 3);
            Assert.Equal("MusicSunsetLand", music.clip.name);
            Assert.True(music.isPlaying);

            var ads = CityMergeServices.GetAdManager();
            Assert.True(ads.CanShowInterstitial());
            Play.Click(Navigation.changeMainWorldButton);
            Assert.Equal(Play.Data.GetCameraXPosition(WorldType.First), Camera.main.transform.position.x, 3);
            Assert.Equal("backgroundMusic", music.clip.name);
            Assert.False(ads.CanShowInterstitial());
            // On return to the first town the townSwitch state is greenlandBonus, and the bonus
            // button is live.
            Assert.Equal("greenlandBonus", Context.GetValue<string>("townSwitch"));

            double gold = Play.Data.GetPlayerSoftCurrency(WorldType.First);
            double perSecond = Context.GetNoGoldPerSecond(WorldType.First);
            Assert.True(perSecond > 0);
            Navigation.townSwitchBonusButton.onClick.Invoke();
            // The bonus pays 20 times the no-boost gold per second, e.g. 3.5 per second gives 70.
            Assert.Equal(gold + 20 * perSecond, Play.Data.GetPlayerSoftCurrency(WorldType.First), 6);
            // Claiming clears the first world's HasTownSwitchBonus and the state turns to
            // disableBonus, so it pays once.
            Assert.False(player.NewWorldData[0].HasTownSwitchBonus);
            Assert.Equal("disableBonus", Context.GetValue<string>("townSwitch"));
            Assert.Empty(EngineDriver.Exceptions);
        }

        [Fact]
        public void LevelEightOpensSunsetAndTheWorldButtonsSwitchTownsWithTheirBonus()
        {
            Process.RunFresh(typeof(TownJobTests), nameof(SecondTownBody));
        }
    }
}
