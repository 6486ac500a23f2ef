/*
 * Drives the achievement panel. It builds the achievements shown for the active world by joining
 * the player's saved achievement entries with the full achievement definitions. It writes a value
 * for each row into the shared GameDataContext and then asks the view to initialise its rows. Rows
 * are rebuilt when the view appears, when AchievementManager reports a change in whether anything
 * can be claimed, and after a claim. A row click is mapped back to a definition by rebuilding the
 * same filtered list, so the filtering in OnAchievementClaimed and LoadAchievements must stay
 * identical. Claims are also sent to analytics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrataRen.CityMerge.Audio;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.UI.Views;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.UI;
using Game.Scripts.Controllers.GAchievement;
using Game.Scripts.Data.GAchievement;

namespace BrataRen.CityMerge.UI
{
    public class AchievementPanelController : IUIController
    {
        private readonly DataProvider _dataProvider;
        private readonly GameDataContext _gameDataContext;
        private readonly UINavigationController _navigationController;
        private readonly AchievementPanelView _achievementPanelView;

        /// <summary>
        /// Looks up the scene's UINavigationController, takes the view registered as
        /// "achievement_panel" and registers this controller under the same id. That view must
        /// already be registered, because BindButtonHandlers uses it straight away.
        /// </summary>
        public AchievementPanelController(GameDataContext gameDataContext)
        {
            _gameDataContext = gameDataContext;
            _dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            _navigationController = UnityEngine.Object.FindObjectOfType<UINavigationController>();
            _achievementPanelView = _navigationController.GetRegisteredView<AchievementPanelView>("achievement_panel");
            _navigationController.RegisterController(this, "achievement_panel");

            BindButtonHandlers();
        }

        private void BindButtonHandlers()
        {
            _achievementPanelView.BindCloseButtonHandler(OnCloseButtonPressed);
            _achievementPanelView.BindOnItemClickedHandler(OnAchievementClaimed);

            // The manager events are subscribed before UpdatePlayerData is called, so any event
            // that call raises already reaches these handlers.
            AchievementManager.Instance.CanClaimAchievement += CanClaimAchievementHandler;
            AchievementManager.Instance.AchievementClaimEvent += ClaimAchievementHandler;

            AchievementManager.Instance.UpdatePlayerData();
        }

        /// <summary>
        /// Sends one "achievements" analytics event per claim. The currency label is "coin" in the
        /// First world and "bucks" in any other, and the reward is turned into text by string
        /// concatenation.
        /// </summary>
        private void ClaimAchievementHandler(Achievement achievement, double achievementReward)
        {
            var analytics = ServiceLocator.Instance.GetService<AnalyticsService>();

            var data = new Dictionary<string, string>
            {
                { "achievement_id", achievement.Id.ToString() },
                { "currency", World.ActiveWorld == WorldType.First ? "coin" : "bucks" },
                { "reward", "" + achievementReward },
            };
            analytics.TrackEvent("achievements", data);
        }

        /// <summary>
        /// Stores the new claimable flag in the data context, then rebuilds the rows so their
        /// button states match it.
        /// </summary>
        private void CanClaimAchievementHandler(bool canClaim)
        {
            _gameDataContext.UpdateAchievementUIState(canClaim);
            this.LoadAchievements();
        }

        /// <summary>
        /// The clicked item's Id is used as a position in the filtered list, not as an achievement
        /// Id: with filtered definitions [7, 9, 12], Id 1 selects achievement 9. The claim reaches
        /// AchievementManager only when the player's entry for that achievement is in the Claim
        /// state, and the rows are then reloaded.
        /// </summary>
        private void OnAchievementClaimed(AchievementItemController achievementItemController)
        {
            var data = _dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData");
            var achievements = data.Achievements;

            var allAchievements = _dataProvider.GetSingleData<AchievementList>(DataProvider.ACHIEVEMENTS_PATH)
                .Achievements;

            // Pairs every player entry with every definition and keeps the definitions whose Id
            // matches and whose World is the active world, so the result follows the order of the
            // player's entries rather than the order of the definition file.
            var aggregate = achievements.SelectMany(playerAchievementData => allAchievements,
                    (playerAchievementData, allAchievement) => new {playerAchievementData, allAchievement})
                .Where(a => a.allAchievement.Id == a.playerAchievementData.Id && a.allAchievement.World == World.ActiveWorld)
                .Select(a => a.allAchievement).ToList();

            //remove all prerequisites
            for (var i = aggregate.Count - 1; i >= 0; i--)
            {
                // The walk runs backwards so that RemoveAt only shifts entries that have already
                // been visited.
                var achievement = aggregate[i];
                // A definition whose Prerequisites contain -1 is dropped when the player's entry
                // for it is in any state other than Claim.
                if (Array.Exists(achievement.Prerequisites, element => element == -1))
                {
                    var isClaimed = achievements.Any(playerAchievementData => playerAchievementData.Id == achievement.Id &&
                                                                              playerAchievementData.State !=
                                                                              AchievementState.Claim);
                    if (isClaimed) aggregate.RemoveAt(i);
                }
            }

            // The item's Id must be below the list's Count, or the indexer throws
            // ArgumentOutOfRangeException.
            var clickedItem = aggregate[achievementItemController.Id];

            var playerData = achievements.FirstOrDefault(a => a.Id == clickedItem.Id);

            if (playerData != null && clickedItem != null && playerData.State == AchievementState.Claim)
            {
                AchievementManager.Instance.Claim(clickedItem.Type, World.ActiveWorld);
                this.LoadAchievements();
            }
        }

        private void OnCloseButtonPressed()
        {
            _navigationController.CloseView(_achievementPanelView.viewId);
        }

        public void OnViewAppear()
        {
            this.LoadAchievements();
        }

        /// <summary>
        /// Rebuilds every row from scratch. It filters the list as OnAchievementClaimed does, then
        /// writes text, reward, badge and star values under keys of the form
        /// "achievements_item.&lt;index&gt;.&lt;field&gt;". The index follows the filtered list, so
        /// the third row's title goes to "achievements_item.2.displayName".
        /// </summary>
        private void LoadAchievements()
        {
            const string CONTEXT_BASE = "achievements_item";
            var data = _dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData");
            var achievements = data.Achievements;

            var allAchievements = _dataProvider.GetSingleData<AchievementList>(DataProvider.ACHIEVEMENTS_PATH)
                .Achievements;
            var aggregate = achievements.SelectMany(playerAchievementData => allAchievements,
                    (playerAchievementData, allAchievement) => new {playerAchievementData, allAchievement})
                .Where(a => a.allAchievement.Id == a.playerAchievementData.Id && a.allAchievement.World == World.ActiveWorld)
                .Select(a => a.allAchievement).ToList();

            //remove all prerequisites
            for (var i = aggregate.Count - 1; i >= 0; i--)
            {
                var achievement = aggregate[i];
                if (Array.Exists(achievement.Prerequisites, element => element == -1))
                {
                    var isClaimed = achievements.Any(playerAchievementData => playerAchievementData.Id == achievement.Id &&
                                                                              playerAchievementData.State !=
                                                                              AchievementState.Claim);
                    if (isClaimed) aggregate.RemoveAt(i);
                }
            }

            //setting displayName, description
            var currencyPerSecond = AchievementManager.Instance.GetRawCurrencyPerSecond();
            for (int i = 0; i < aggregate.Count; i++)
            {
                var achievement = aggregate[i];

                _gameDataContext.SetValue(CONTEXT_BASE + "." + i + ".displayName", achievement.Name);
                _gameDataContext.SetValue(CONTEXT_BASE + "." + i + ".descriptionName",
                    achievement.Description);

                // Reward acts as a multiplier of the raw currency-per-second rate: a Reward of 60
                // at 2.5 per second gives 150. rewardValue is passed by ref, so the printed number
                // is whatever the call leaves in it. The returned suffix is appended after "#.##"
                // formatting, which keeps at most two decimals and prints zero as an empty string.
                var rewardValue = achievement.Reward * currencyPerSecond;
                double doubleValue = rewardValue;
                var sufixString = Utils.GetFormattedValue(doubleValue, ref rewardValue);
                _gameDataContext.SetValue(CONTEXT_BASE + "." + i + ".reward", rewardValue.ToString("#.##") + sufixString);
            }

            for (int i = 0; i < aggregate.Count; i++)
            {
                var achievement = aggregate[i];

                //grouped achievements logic
                var itemPositionInGroup = 0;
                // counter ends as the number of definitions sharing this achievement's Type and
                // World. itemPositionInGroup ends as this achievement's zero-based place among
                // them, in definition-file order.
                var counter = 0;
                var id = achievement.Id;

                foreach (var achievementData in allAchievements)
                {
                    if (achievement.Type == achievementData.Type && achievementData.World == achievement.World)
                    {
                        if (achievementData.Id == achievement.Id)
                        {
                            itemPositionInGroup = counter;
                        }

                        counter++;
                    }
                }

                itemPositionInGroup = (itemPositionInGroup == -1) ? 0 : itemPositionInGroup;

                // Every row in the filtered list came from a player entry with the same Id, so a
                // matching state is found here.
                var achievementState = (from playerAchievementData in achievements
                    where playerAchievementData.Id == achievement.Id
                    select playerAchievementData.State).FirstOrDefault();
                var badgeState = "unstarted";
                var starEmptyState = "first";
                // Maps group size and position to sprite states, and any combination without a
                // case keeps the defaults "unstarted" and "first". For example, in a group of 3
                // the item at position 2 gets badge "second", empty stars "third" and full stars
                // "second", while position 0 in any group gets badge "unstarted".
                switch (counter)
                {
                    case 1:
                        badgeState = itemPositionInGroup == 0 ? "unstarted" : "third";
                        break;
                    case 2:
                        switch (itemPositionInGroup)
                        {
                            case 1:
                                badgeState = "first";
                                break;
                            case 2:
                                badgeState = "third";
                                break;
                        }

                        starEmptyState = "second";
                        break;

                    case 3:
                        switch (itemPositionInGroup)
                        {
                            case 1:
                                badgeState = "first";
                                break;
                            case 2:
                                badgeState = "second";
                                break;
                            case 3:
                                badgeState = "third";
                                break;
                        }

                        starEmptyState = "third";
                        break;
                }

                var starFullState = "unstarted";
                switch (itemPositionInGroup)
                {
                    case 1:
                        starFullState = "first";
                        break;
                    case 2:
                        starFullState = "second";
                        break;
                    case 3:
                        starFullState = "third";
                        break;
                }

                // A Done entry shows the full-star state "third" whatever its position in the
                // group.
                if (achievementState == AchievementState.Done)
                {
                    starFullState = "third";
                }

                _gameDataContext.SetValue(CONTEXT_BASE + "." + i + ".badgeState", badgeState);
                _gameDataContext.SetValue(CONTEXT_BASE + "." + i + ".starEmptyState", starEmptyState);
                _gameDataContext.SetValue(CONTEXT_BASE + "." + i + ".starFullState", starFullState);
                // buttonState is the enum member's name as text, for example "Claim" or "Done".
                _gameDataContext.SetValue(CONTEXT_BASE + "." + i + ".buttonState", achievementState.ToString());
            }

            // After the per-index fields are set, the whole list is loaded under the same base key
            // and the JSON returned for it is stored as "achievements.items". StartItems then
            // calls Init on each row the view currently holds.
            var json = _gameDataContext.LoadObjectListIntoContext(aggregate.ConvertAll(item => (object) item),
                CONTEXT_BASE);
            _gameDataContext.SetValue("achievements.items", json);

            _achievementPanelView.StartItems();
        }

        public void OnViewDisappear()
        {
            //nothing to do here
        }
    }
}
