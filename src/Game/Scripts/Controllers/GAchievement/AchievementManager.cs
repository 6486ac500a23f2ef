/*
 * Tracks achievement progress for both worlds as a list of AchievementController objects and saves
 * it into the player data. CreateAchievementManager makes a single instance, reached through
 * Instance. Initialize must run before any other call: it fetches DataProvider, builds Controllers
 * from saved achievements or seeds the starting ones, and subscribes to world changes. Game code
 * feeds progress through Update; Claim pays a reward scaled by current income, starts follow-up
 * achievements and raises AchievementClaimEvent. UpdatePlayerData writes Controllers back,
 * persists them and raises CanClaimAchievement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entitas;
using BrataRen.CityMerge;
using BrataRen.CityMerge.Audio;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.Services;
using UnityEngine;
using Game.Scripts.Data.GAchievement;

namespace Game.Scripts.Controllers.GAchievement
{
    public sealed class AchievementManager : IInitializeSystem
    {
        private readonly World[] _worlds;
        private DataProvider _dataProvider;

        public event AchievementClaimEvent AchievementClaimEvent;
        public event CanClaimAchievement CanClaimAchievement;

        public static AchievementManager Instance { get; set; }

        /// <summary>
        /// GetAchievement returns the first controller whose type and world match, so list order
        /// decides which controller receives Update progress.
        /// </summary>
        public List<AchievementController> Controllers;

        public static AchievementManager CreateAchievementManager(World[] worlds)
        {
            // Returns the existing instance when there is one, and the worlds argument is then
            // ignored.
            return Instance ?? (Instance = new AchievementManager(worlds));
        }

        private AchievementManager(World[] worlds)
        {
            _worlds = worlds;
        }

        private void CreateControllers()
        {
            Controllers = new List<AchievementController>();

            // Each saved entry's value and state is restored and paired with the achievement
            // definition of the same id.
            var achievements = _dataProvider.GetSingleData<AchievementList>(DataProvider.ACHIEVEMENTS_PATH).Achievements;

            var achievementDatas = _dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData").Achievements;
            foreach (var achievementData in achievementDatas)
            {
                Controllers.Add(new AchievementController(
                    achievements.Find(a => a.Id == achievementData.Id),
                    achievementData.Value,
                    achievementData.State));
            }

            // No saved entries means a first login, so a controller is seeded for every
            // achievement whose prerequisites include 0 or -1.
            if (Controllers.Count == 0) // Player first log in.
            {
                Controllers.Clear();
                foreach (var achievement in achievements)
                {
                    if (achievement.Prerequisites.Any(p => p == 0 || p == -1))
                        Controllers.Add(new AchievementController(achievement));
                }
            }

            // Brings active controllers up to date with progress already stored in the saved
            // player data.
            CheckForCompletedAchievements();
        }


        /// <summary>
        /// Only Active controllers are touched. For each one, a current total is read from saved
        /// player data, the controller's stored Value is subtracted, and the result, clamped at
        /// zero, is passed to Update. For example, 500 experience with a stored Value of 300 sends
        /// 200. Types other than Experience, Having and Discover are skipped.
        /// </summary>
        private void CheckForCompletedAchievements()
        {
            var data = _dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData");

            foreach (var controller in Controllers)
            {
                if (controller.State != AchievementState.Active)
                {
                    continue;
                }

                switch (controller.Achievement.Type)
                {
                    case AchievementType.Experience:

                        // NewWorldData is indexed by the integer value of the achievement's world.
                        var playerExperience = data.NewWorldData[(int)controller.Achievement.World].Exp;
                        playerExperience -= (int)controller.Value;
                        playerExperience = playerExperience < 0 ? 0 : playerExperience;
                        Update(controller.Achievement.Type, controller.Achievement.World, playerExperience, "NOT NATIVE");

                        break;
                    case AchievementType.Having:
                        
                        var havingCounter = 0;
                        foreach (var playerBuilding in data.NewWorldData[(int)controller.Achievement.World].Buildings)
                        {
                            // Having counts only buildings with this single id.
                            if (playerBuilding.BuildingId == "residential_39")
                            {
                                havingCounter++;
                            }
                        }
                        havingCounter -= (int)controller.Value;
                        havingCounter = havingCounter < 0 ? 0 : havingCounter;
                        Update(controller.Achievement.Type, controller.Achievement.World, havingCounter, "NOT NATIVE");

                        break;

                    case AchievementType.Discover:
                        
                        var achievementCounter = 0;
                        foreach (var id in data.unlockedBuildingIds)
                        {
                            // Discover splits the unlocked ids by world: ids containing sunset, in
                            // any case, count for Second and all other ids count for First.
                            if (controller.Achievement.World == WorldType.Second)
                            {
                                if (id.ToLower().Contains("sunset"))
                                    achievementCounter++;
                            }
                            else if (controller.Achievement.World == WorldType.First)
                            {
                                if (!id.ToLower().Contains("sunset"))
                                    achievementCounter++;
                            }
                        }
                        achievementCounter -= (int)controller.Value;
                        achievementCounter = achievementCounter < 0 ? 0 : achievementCounter;
                        Update(controller.Achievement.Type, controller.Achievement.World, achievementCounter, "NOT NATIVE");

                        break;
                }

            }

        }

        /// <summary>
        /// Sums the per-minute output of each active-world non-crate generator, halving buildings
        /// whose party house is having fun, and returns the total per second. For example, 4 every
        /// 2 s is 120 per minute, or 60 while partying, which gives 1 per second.
        /// </summary>
        public double GetRawCurrencyPerSecond()
        {
            var world = _worlds[(int)World.ActiveWorld];
            var result = 0d;
            foreach (var entity in world.GetAllBuildingEntities())
            {
                if (entity.hasCrate || !entity.hasSoftCurrencyGenerator)
                    continue;
                var generationInMinute = SoftCurrencyGenFactory.Instance.GetsoftCurrencyGen(entity, entity.world.WorldType) / entity.softCurrencyGenerator.softCurrencyGenPeriod * 60;
                if (entity.hasPartyHouse && entity.partyHouse.HavingFun)
                {
                    generationInMinute /= 2d;
                }
                result += generationInMinute;
            }

            return result / 60;
        }


        private void PrintActiveAchivements()
        {
            foreach (var achievementController in Controllers)
            {
                Debug.Log("----&&" + achievementController.Value + " " + achievementController.Achievement.Description + " " + achievementController.State);
            }
        }

        /// <summary>
        /// Passes the value to the first controller matching type and world. The player data is
        /// rewritten and saved only when Process reports a change; with no matching controller the
        /// call does nothing.
        /// </summary>
        public void Update(AchievementType achievementType, WorldType worldType, double value = 1, string native = "native")
        {
            var achievement = GetAchievement(achievementType, worldType);
            if (achievement != null)
            {
                var updated = achievement.Process(value);
                if (updated)
                    UpdatePlayerData();
            }
        }

        public AchievementController GetAchievement(AchievementType achievementType, WorldType worldType)
        {
            return Controllers.FirstOrDefault(
                    achievementController => achievementController.Achievement.Type == achievementType &&
                                             achievementController.Achievement.World == worldType);
        }

        public void Initialize()
        {
            _dataProvider = ServiceLocator.Instance.GetService<DataProvider>();

            CreateControllers();

            World.WorldChangeEventHandler += OnWorldChanged;
        }

        /// <summary>
        /// Saves on every world switch, which also re-raises CanClaimAchievement for the newly
        /// active world.
        /// </summary>
        private void OnWorldChanged(WorldType oldtype)
        {
            UpdatePlayerData();

        }

        /// <summary>
        /// Only a controller in the Claim state can be claimed; anything else returns with no
        /// sound, reward or event.
        /// </summary>
        public void Claim(AchievementType achievementType, WorldType worldType)
        {
            var achievement = GetAchievement(achievementType, worldType);

            if (achievement == null || achievement.State != AchievementState.Claim)
                return;
            
            AudioController.Inst.PlayEffect("AchievementClaim");
            
            achievement.NextState();

            // The reward is the achievement's Reward multiplied by the active world's raw income
            // per second, and it is added to the active world's soft currency.
            var reward = achievement.Achievement.Reward * GetRawCurrencyPerSecond();

            _dataProvider.SetPlayerSoftCurrency(_dataProvider.GetPlayerSoftCurrency(World.ActiveWorld) + reward, World.ActiveWorld);

            // Follow-up achievements are created before the completion check, so newly added ones
            // are caught up from saved data at once.
            UpdateControllers();
            CheckForCompletedAchievements();
            OnAchievementClaimEvent(achievement.Achievement, reward);

        }

        /// <summary>
        /// For each Done controller, every definition that lists its id as a prerequisite and has
        /// no controller yet is started. A follower of the same type replaces the done controller
        /// in place and inherits its Value; a follower of another type is appended with fresh
        /// progress.
        /// </summary>
        private void UpdateControllers()
        {
            var achievements = _dataProvider.GetSingleData<AchievementList>(DataProvider.ACHIEVEMENTS_PATH).Achievements;

            // Count is reread on each pass, so appended controllers are visited as well.
            for (var i = 0; i < Controllers.Count; i++)
            {
                // This local keeps the done controller even after its slot is replaced, so its
                // remaining followers are still matched against its id.
                var achievement = Controllers[i];

                if (achievement.State != AchievementState.Done)
                    continue;

                foreach (var startingAchievement in achievements)
                {
                    if (!startingAchievement.Prerequisites.Contains(achievement.Achievement.Id) ||
                        Controllers.Any(c => c.Achievement.Id == startingAchievement.Id))
                        continue;

                    if (startingAchievement.Type == achievement.Achievement.Type)
                    {
                        var newAchievement = new AchievementController(startingAchievement, Controllers[i].Value);
                        Controllers[i] = newAchievement;
                    }
                    else
                    {
                        var newAchievement = new AchievementController(startingAchievement);
                        Controllers.Add(newAchievement);
                    }
                }
            }

            UpdatePlayerData();
        }

        /// <summary>
        /// Replaces the saved achievement list with the current controllers, persists it, and tells
        /// listeners whether any claimable achievement belongs to the active world.
        /// </summary>
        public void UpdatePlayerData()
        {
            bool receivedAchievementWorldActive = false;

            var data = _dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData");
            data.Achievements.Clear();
            foreach (var controller in Controllers)
            {
                var playerAchievementData = new PlayerAchievementData
                {
                    Id = controller.Achievement.Id,
                    Value = controller.Value,
                    State = controller.State
                };
                data.Achievements.Add(playerAchievementData);
                
                if (controller.State == AchievementState.Claim && controller.Achievement.World == World.ActiveWorld)
                    receivedAchievementWorldActive = true;
            }

            _dataProvider.PersistPlayerData();
            OnCanClaimAchievement(receivedAchievementWorldActive);
        }

        private void OnAchievementClaimEvent(Achievement achievement, double achievementReward)
        {
            var handler = AchievementClaimEvent;
            if (handler != null) handler(achievement, achievementReward);
        }

        private void OnCanClaimAchievement(bool canClaim)
        {
            var handler = CanClaimAchievement;
            if (handler != null) handler(canClaim);
        }
    }
}
