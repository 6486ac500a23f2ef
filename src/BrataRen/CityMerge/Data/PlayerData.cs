/*
 * The saved state of a player (Data/defaultPlayerData is the new-player template): per town the
 * experience, gold, saved map and timers; then the unlocked buildings, shop purchase counts,
 * achievements, boosters bought and settings. playerBuildings is the single-town layout of older
 * saves, kept empty. Nothing in the game asks for the notification permission, so the template
 * has IsAskForLocalNotification set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.Services;
using Entitas;
using Game.Scripts.Data.GAchievement;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BrataRen.CityMerge.Data
{
    /// <summary>
    /// Saved by member name rather than number (see the converter on BetterCrateType below), so
    /// renaming a member breaks loading of existing saves, while reordering does not.
    /// </summary>
    public enum BetterCrateType
    {
        Normal = 0,
        TierTwo = 1,
        TierThree = 2,
        TierFour = 3
    }

    [Serializable]
    public class PlayerData
    {
        public List<PlayerBuilding> playerBuildings;
        /// <summary>
        /// Indexed by (int)WorldType throughout this class, so it must hold one entry per town in
        /// enum order; a missing entry makes the getters and AddPlayerBuilding throw.
        /// </summary>
        public List<PlayerNewWorldData> NewWorldData;
        public List<string> unlockedBuildingIds;
        public Dictionary<string, int> buildingPurchaseCounts;
        public List<PlayerAchievementData> Achievements;
        [JsonConverter(typeof(StringEnumConverter))]
        public BetterCrateType BetterCrateType;
        public bool PurchasedMoreMysteryBooster;
        public bool PurchasedDropIncrease;
        public bool RemoveAds;
        public bool AudioEnabled;
        public bool MusicEnabled;
        public bool LocalNotifications;
        public bool IsAskForLocalNotification;
        public int PlayerHardCurrency;
        public long PartyEndTime;
        public bool HasGiftBefore;

        public int GetExperience(WorldType world) { return NewWorldData[(int)world].Exp; }

        public void SetExperience(int exp, WorldType world) { NewWorldData[(int)world].Exp = exp; }

        public double GetPlayerCurrency(WorldType world) { return NewWorldData[(int)world].SoftCurrency; }

        /// <summary>
        /// Reads the IsMaxLevel flag stored when the building was saved, not the current building
        /// data; an empty map gives false.
        /// </summary>
        public bool HasMaxLevelBuilding(WorldType world)
        {
            return NewWorldData[(int)world].Buildings.Any(b => b.IsMaxLevel);
        }

        /// <summary>
        /// Saves a building or crate entity into its town's map.
        /// </summary>
        public void AddPlayerBuilding(Entity entity)
        {
            // A crate stores the id of the building it holds, has a CrateId and a purchase flag; a
            // plain building gets a null CrateId and false for WasPurchased. HavingFun is false
            // unless the entity has a party house.
            var building = new PlayerBuilding
            {
                EntityId = entity.view.entityId,
                BuildingId = entity.hasCrate ? entity.crate.buildingData.id : entity.building.id,
                CrateId = entity.hasCrate ? entity.crate.crateId : null,
                WasPurchased = entity.hasCrate && entity.crate.wasPurchased,
                GridPosition = entity.grid.gridPosition,
                IsCrate = entity.hasCrate,
                IsMysteryBox = entity.hasMysteryBox,
                WorldType = entity.world.WorldType,
                HavingFun = entity.hasPartyHouse && entity.partyHouse.HavingFun
            };
            // A null result (unknown id) is allowed and just leaves IsMaxLevel false.
            var data = ServiceLocator.Instance.GetService<DataProvider>().GetBuildingDataById(building.BuildingId);
            // maxMergeMult is truncated before the comparison, so for example 1.5 counts as max
            // level while 2.0 does not; crates are never max level.
            building.IsMaxLevel = !building.IsCrate && data != null && (int)data.maxMergeMult == 1;
            // The map chosen is the entity's own town, not the active one, so a building of a town
            // the player is not viewing is filed in that town's list.
            NewWorldData[(int)building.WorldType].Buildings.Add(building);
        }
    }

    [Serializable]
    public class PlayerNewWorldData
    {
        public List<PlayerBuilding> Buildings;
        public int Exp;
        public double SoftCurrency;
        public bool HasTownSwitchBonus;
        public DateTime MysteryBoxTime;
    }

    [Serializable]
    public class PlayerBuilding
    {
        public int EntityId;
        public string BuildingId;
        public string CrateId;
        public bool WasPurchased;
        public CityIntVector2 GridPosition;
        public bool IsCrate;
        public bool IsMysteryBox;
        public WorldType WorldType;
        public bool HavingFun;
        public bool IsMaxLevel;
    }
}
