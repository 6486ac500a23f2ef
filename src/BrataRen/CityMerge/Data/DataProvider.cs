/*
 * The game's data service. GetSingleData reads a JSON resource once and then hands out the same
 * object for that path, so changes made to it are seen everywhere; a copy saved with PersistData
 * (a JSON file under Application.persistentDataPath, same relative path) is read instead of the
 * resource. Plain keys such as "crate_count" live in memory only (OverrideData). On top of that it
 * keeps the player's state (gold, diamonds, experience and level, unlocked buildings, boosters)
 * in the player data and makes building and crate entities.
 *
 * Levels: GetPlayerLevel is the 0-based index into GameConfig.levelExperience; GetRealPlayerLevel
 * is the level a player sees (index + 1, a new player is 1). PlayerLevelChangeHandler and
 * World.WorldActivationLevel use the real level.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.Services.Store;
using BrataRen.Framework.UI;
using Entitas;
using Newtonsoft.Json;
using UnityEngine;

namespace BrataRen.CityMerge.Data
{
    /// <summary>
    /// Raised by GainExperience with the real (1-based) level before and after the gain, which can
    /// differ by more than one.
    /// </summary>
    public delegate void PlayerLevelChange(int oldLevel, int newLevel, WorldType world);
    public delegate void ExperienceChange(int experience, WorldType world);
    public delegate void SoftCurrencyChange(double softCurrency, WorldType world);
    public delegate void HardCurrencyChange(int hardCurrency);

    /// <summary>
    /// The IDataStore handed over in RegisterProvider is used only for the faster-crates timer;
    /// everything else goes through the data cache and JSON files.
    /// </summary>
    public class DataProvider : IProvider, IHasOPDependency<IDataStore>
    {
        public const string CRATE_NORMAL_RESIDENTIAL_ID = "crate_normal_residential";
        public const string CRATE_NORMAL_RESIDENTIAL_SUNSET_ID = "crate_normal_residential_sunset";
        public const string CRATE_NORMAL_RESIDENTIAL_ID2 = "crate_normal_residential_2";
        public const string CRATE_NORMAL_RESIDENTIAL_ID3 = "crate_normal_residential_3";
        public const string CRATE_NORMAL_RESIDENTIAL_ID4 = "crate_normal_residential_4";
        public const string MYSTERY_BOX_SPAWN_ID = "mystery_box";
        public const string MYSTERY_BOX_SPAWN_ID2 = "mystery_box_2";
        public const string GIFT_BOX_SHOP_ID = "gift_box";
        public const string MOVIE_BOX_SPAWN_ID = "movie_box";
        public const string ACHIEVEMENTS_PATH = "Data/achievements";
        /// <summary>
        /// Holds both the building list and the crate list, so every building and crate lookup
        /// reads this one cached object.
        /// </summary>
        const string BUILDING_DATA_PATH = "Data/Buildings/building_data";
        /// <summary>
        /// Key in the IDataStore, not in the player data, so this timer is saved apart from
        /// PersistPlayerData.
        /// </summary>
        const string FASTER_CRATES_KEY = "fasterCratesRemainingTime";

        public event PlayerLevelChange PlayerLevelChangeHandler;
        public event ExperienceChange ExperienceChangeHandler;
        public event SoftCurrencyChange SoftCurrencyChangeHandler;
        public event HardCurrencyChange HardCurrencyChangeHandler;

        public UINavigationController NavigationController { get; set; }

        /// <summary>
        /// Cache keyed by resource path or plain key. It holds the deserialized objects themselves,
        /// so every caller of the same path shares and mutates one instance.
        /// </summary>
        readonly Dictionary<string, object> data = new Dictionary<string, object>();
        IDataStore dataStore;
        /// <summary>
        /// In memory only: a new DataProvider starts with the special-building toggle on.
        /// </summary>
        bool canSpawnSpecialBuilding = true;

        public void Awake() { }
        public void Start() { }
        public void Destroy() { }

        public void RegisterProvider(IDataStore provider)
        {
            dataStore = provider;
        }

        // Nothing is deferred: every Persist call writes at once.
        public void Update() { }

        #region data
        /// <summary>
        /// Looks in the cache first, then in a saved file, then in the resource. A saved file wins
        /// over the resource even when both exist. Reading a cached key with a different T than the
        /// stored object throws an InvalidCastException from the cast.
        /// </summary>
        public T GetSingleData<T>(string path, T defaultValue = default(T))
        {
            object value;
            if (data.TryGetValue(path, out value))
                return (T)value;

            string json = null;
            if (File.Exists(SavePath(path)))
                json = File.ReadAllText(SavePath(path));
            else
            {
                var asset = Resources.Load<TextAsset>(path);
                if (asset != null)
                    json = asset.text;
            }
            // Nothing is cached on a miss, so a later call looks for the file and resource again.
            if (json == null)
                return defaultValue;

            T result = JsonConvert.DeserializeObject<T>(json);
            data[path] = result;
            return result;
        }

        /// <summary>
        /// Replaces the cache entry without writing a file; a later GetSingleData of the same key
        /// returns this value instead of loading.
        /// </summary>
        public void OverrideData<T>(string key, T value)
        {
            data[key] = value;
        }

        /// <summary>
        /// The cache is updated first so readers see the value at once. The directory is created
        /// because paths such as "Data/defaultPlayerData" hold folders. The whole object is written
        /// again on every call.
        /// </summary>
        public void PersistData<T>(string path, T value)
        {
            data[path] = value;
            Directory.CreateDirectory(Path.GetDirectoryName(SavePath(path)));
            File.WriteAllText(SavePath(path), JsonConvert.SerializeObject(value));
        }

        /// <summary>
        /// Saves whatever object is cached, or loaded now, for the path, so edits made to the
        /// shared instance reach disk.
        /// </summary>
        public void PersistSingleData<T>(string path)
        {
            PersistData(path, GetSingleData<T>(path));
        }

        public void PersistPlayerData()
        {
            PersistSingleData<PlayerData>(Consts.DEFAULT_PLAYER_DATA_PATH);
        }

        /// <summary>
        /// Deletes the saved file and drops the cached object, so the next read of the player data
        /// falls back to the resource default.
        /// </summary>
        public void ClearPlayerData()
        {
            if (File.Exists(SavePath(Consts.DEFAULT_PLAYER_DATA_PATH)))
                File.Delete(SavePath(Consts.DEFAULT_PLAYER_DATA_PATH));
            data.Remove(Consts.DEFAULT_PLAYER_DATA_PATH);
        }

        /// <summary>
        /// For example "Data/defaultPlayerData" maps to Data/defaultPlayerData.json under
        /// persistentDataPath.
        /// </summary>
        static string SavePath(string path)
        {
            return Path.Combine(Application.persistentDataPath, path + ".json");
        }

        /// <summary>
        /// Each access goes through GetSingleData, so after the first load it is the same cached
        /// object; changes to it stay in memory until PersistPlayerData.
        /// </summary>
        PlayerData Player { get { return GetSingleData<PlayerData>(Consts.DEFAULT_PLAYER_DATA_PATH); } }

        /// <summary>
        /// NewWorldData is indexed by the enum's integer value, so it needs an entry at each
        /// WorldType position in use.
        /// </summary>
        PlayerNewWorldData WorldData(WorldType world) { return Player.NewWorldData[(int)world]; }

        /// <summary>
        /// The Second town has its own config; every other world reads gameConfig.
        /// </summary>
        GameConfig Config(WorldType world)
        {
            return GetSingleData<GameConfig>(world == WorldType.Second ? "Data/second_world_data" : "Data/gameConfig");
        }

        BuildingData Buildings { get { return GetSingleData<BuildingData>(BUILDING_DATA_PATH); } }

        public AudioEventMapData GetAudioEventMap()
        {
            return GetSingleData<AudioEventMapData>("Data/audioEventMap");
        }

        public PriceCurrency GetItemCurrencyType(string itemId)
        {
            PriceCurrency currency;
            // Ids missing from the store items map give PriceCurrency.Unknown instead of throwing.
            return GetSingleData<Dictionary<string, PriceCurrency>>("Data/storeItems").TryGetValue(itemId, out currency)
                ? currency : PriceCurrency.Unknown;
        }
        #endregion

        #region currency
        public double GetPlayerSoftCurrency(WorldType world) { return Player.GetPlayerCurrency(world); }

        public void SetPlayerSoftCurrency(double value, WorldType world)
        {
            // Writes the town's gold and then raises the change event with the new total.
            WorldData(world).SoftCurrency = value;
            if (SoftCurrencyChangeHandler != null) SoftCurrencyChangeHandler(value, world);
        }

        public void AddSoftCurrency(double amount, WorldType world)
        {
            // A negative amount subtracts; the affordability check belongs to SpendGold.
            SetPlayerSoftCurrency(GetPlayerSoftCurrency(world) + amount, world);
        }

        /// <summary>
        /// Takes the price when the town holds enough gold; otherwise changes nothing and returns false.
        /// </summary>
        public bool SpendGold(double price, WorldType world)
        {
            // Gold 100 with price 100 passes and leaves 0; price 101 returns false and leaves the
            // gold untouched.
            if (GetPlayerSoftCurrency(world) < price)
                return false;
            AddSoftCurrency(-price, world);
            return true;
        }

        public int GetPlayerHardCurrency() { return Player.PlayerHardCurrency; }

        public void SetPlayerHardCurrency(int value)
        {
            // Diamonds are one balance for both towns and carry no world in their event.
            Player.PlayerHardCurrency = value;
            if (HardCurrencyChangeHandler != null) HardCurrencyChangeHandler(value);
        }

        public bool HasHardCurrency(int amount) { return GetPlayerHardCurrency() >= amount; }

        /// <summary>
        /// No balance test here; HasHardCurrency is the separate check.
        /// </summary>
        public void SpendHardCurrency(int amount) { SetPlayerHardCurrency(GetPlayerHardCurrency() - amount); }
        #endregion

        #region experience
        public void GainExperience(int experience, WorldType world)
        {
            // The real level is read before and after so a crossing can be detected.
            int oldLevel = GetRealPlayerLevel(world);
            Player.SetExperience(Player.GetExperience(world) + experience, world);
            // The experience event fires on every gain, the level event only when the real level
            // changed.
            if (ExperienceChangeHandler != null) ExperienceChangeHandler(Player.GetExperience(world), world);

            int newLevel = GetRealPlayerLevel(world);
            if (newLevel != oldLevel && PlayerLevelChangeHandler != null)
                PlayerLevelChangeHandler(oldLevel, newLevel, world);
        }

        public int GetPlayerLevel(WorldType world)
        {
            var table = Config(world).levelExperience;
            int experience = Player.GetExperience(world);
            int level = 0;
            // levelExperience[i] is the experience needed for index i. With the table {0, 100,
            // 250}, 120 experience gives index 1 and 250 gives 2; experience past the last entry
            // stays at the last index, and an empty table gives 0.
            while (level + 1 < table.Length && experience >= table[level + 1])
                level++;
            return level;
        }

        public int GetRealPlayerLevel(WorldType world) { return GetPlayerLevel(world) + 1; }

        public int GetExperienceRequired(int level, WorldType world)
        {
            var table = Config(world).levelExperience;
            // The index is clamped, so -1 reads the first entry and anything past the end reads
            // the last.
            return table[Mathf.Clamp(level, 0, table.Length - 1)];
        }

        public bool HasReachedMaxLevel(WorldType world)
        {
            // True once the level index reaches the table's last entry, e.g. index 2 of a
            // three-entry table.
            return GetPlayerLevel(world) >= Config(world).levelExperience.Length - 1;
        }
        #endregion

        #region buildings
        public BuildingVO GetBuildingById(string id) { return GetBuildingDataById(id); }

        public BuildingVO GetBuildingDataById(string id)
        {
            // Returns the first building with the id, or null.
            return Buildings.buildingData.Find(b => b.id == id);
        }

        public BuildingVO GetBuildingDataByTypeAndLevel(BuildingType type, WorldType world, int level)
        {
            // The first building of that line, town and level; null when the line has no such
            // level.
            return Buildings.buildingData.Find(b => b.buildingType == type && b.worldType == world && b.level == level);
        }

        /// <summary>
        /// A new building entity of that line and level, or null past the line's last level. It is
        /// not on a grid yet.
        /// </summary>
        public Entity GetBuildingByTypeAndLevel(BuildingType type, WorldType world, int level)
        {
            var building = GetBuildingDataByTypeAndLevel(type, world, level);
            return building == null ? null : CreateBuilding(building, world);
        }

        Entity CreateBuilding(BuildingVO building, WorldType world)
        {
            var entity = Pools.sharedInstance.game.CreateEntity();
            // The world is added before AddBuildingProperties, which keeps an existing world, so
            // the entity lands in the requested town rather than the data's worldType.
            entity.AddWorld(world);
            // The prefab is loaded first, so the entity has its view before its building
            // components are added.
            building.LoadBuildingPrefabForEntity(entity);
            building.AddBuildingProperties(entity);
            return entity;
        }

        /// <summary>
        /// Rebuilds a saved crate or building in its town.
        /// </summary>
        public Entity CreateBuildingFromPlayerData(PlayerBuilding saved)
        {
            // The building is looked up by the saved id in both branches; a crate is then wrapped
            // around it.
            var building = GetBuildingDataById(saved.BuildingId);
            if (!saved.IsCrate)
                return CreateBuilding(building, saved.WorldType);

            var entity = GetCrateDataById(saved.CrateId).CreateEntity(building, saved.WasPurchased);
            // CrateVO.CreateEntity gives the crate the building data's world, so the saved town is
            // laid over it.
            entity.ReplaceWorld(saved.WorldType);
            return entity;
        }

        /// <summary>
        /// True only when the id was not unlocked before. Ids with "sunset" belong to the Second town.
        /// </summary>
        public bool AddUnlockedBuilding(string buildingId, WorldType world)
        {
            // Each id is stored once; a repeat changes nothing.
            if (Player.unlockedBuildingIds.Contains(buildingId))
                return false;
            Player.unlockedBuildingIds.Add(buildingId);
            return true;
        }

        public bool IsBuildingUnlocked(string buildingId) { return Player.unlockedBuildingIds.Contains(buildingId); }

        public void UnlockAllBuildingsOfType(BuildingType type)
        {
            // Covers both towns' buildings of that line; ids already unlocked are skipped by
            // AddUnlockedBuilding.
            foreach (var building in Buildings.buildingData.Where(b => b.buildingType == type))
                AddUnlockedBuilding(building.id, building.worldType);
        }

        public void UnlockAllBuildingsOfAllTypes()
        {
            foreach (BuildingType type in Enum.GetValues(typeof(BuildingType)))
                UnlockAllBuildingsOfType(type);
        }

        /// <summary>
        /// The base price, once more for every earlier purchase of the same building.
        /// </summary>
        public double GetPurchaseCostOfBuildingId(string buildingId)
        {
            int count;
            // TryGetValue leaves the count at 0 for a building never bought. With a base price of
            // 50 and two earlier purchases the cost is 150.
            Player.buildingPurchaseCounts.TryGetValue(buildingId, out count);
            return GetBuildingDataById(buildingId).price * (count + 1);
        }

        public void AddBuildingIdPurchaseCount(string buildingId, int count)
        {
            int current;
            Player.buildingPurchaseCounts.TryGetValue(buildingId, out current);
            // Adds to the stored count, starting from 0 when the id has none yet.
            Player.buildingPurchaseCounts[buildingId] = current + count;
        }

        public bool CanPurchaseAnyBuilding()
        {
            // Each unlocked building is priced against the gold of its own town; ids with no
            // building data are skipped, and an empty list gives false.
            return Player.unlockedBuildingIds.Select(GetBuildingDataById).Any(b => b != null &&
                GetPurchaseCostOfBuildingId(b.id) <= GetPlayerSoftCurrency(b.worldType));
        }
        #endregion

        #region crates and mystery boxes
        public CrateVO GetCrateDataById(string crateId)
        {
            // The first crate with the id, or null.
            return Buildings.crateData.Find(c => c.id == crateId);
        }

        /// <summary>
        /// The plain crate of the building's line and town.
        /// </summary>
        public CrateVO GetCrateDataForBuildingType(BuildingVO building)
        {
            // Mystery boxes are passed over, so this finds the first plain crate of the line and
            // town.
            return Buildings.crateData.Find(c => !c.IsMysteryBox && c.buildingType == building.buildingType
                                                 && c.worldType == building.worldType);
        }

        public bool RollForMysteryBox(string mysteryCrateId, WorldType world)
        {
            // The chance comes from the given town's config; a mysteryBoxChance of 0.25 succeeds
            // on about one call in four.
            return UnityEngine.Random.Range(0f, 1f) < Config(world).mysteryBoxChance;
        }

        /// <summary>
        /// A building id the box can hold in that town, other than the previous roll when it has a
        /// choice; "" when it holds none.
        /// </summary>
        public string ChooseRandomBuildingFromMysteryBox(string crateId, string previousBuildingId, WorldType world)
        {
            var crate = GetCrateDataById(crateId);
            // Each listed level becomes that town's building id, and levels with no building are
            // dropped.
            var ids = crate.mysteryLevels.Select(level => GetBuildingDataByTypeAndLevel(crate.buildingType, world, level))
                .Where(b => b != null).Select(b => b.id).ToList();
            // The previous roll is removed only when another id is left, so a box with one choice
            // can repeat it.
            if (ids.Count > 1)
                ids.Remove(previousBuildingId);
            // The integer Random.Range excludes its upper bound, so any index of the list can be
            // picked.
            return ids.Count == 0 ? string.Empty : ids[UnityEngine.Random.Range(0, ids.Count)];
        }

        public bool IsChosenMaxBuildingFromMysteryBox(string crateId, string buildingId)
        {
            // True when the rolled building's level is at or above the highest level the crate
            // lists.
            return GetBuildingDataById(buildingId).level >= GetCrateDataById(crateId).mysteryLevels.Max();
        }

        public int GetMysteryBoxRespinCost(string crateId) { return GetCrateDataById(crateId).respinCost; }

        /// <summary>
        /// The shop cost always comes from the First town's config, whatever town is active.
        /// </summary>
        public int GetMysteryBoxShopCost() { return Config(WorldType.First).mysteryBoxShopCost; }

        /// <summary>
        /// Each town keeps its own mystery box time in its world data.
        /// </summary>
        public void SetPlayerMysteryBoxTime(DateTime time, WorldType world) { WorldData(world).MysteryBoxTime = time; }

        public DateTime GetPlayerMysteryBoxTime(WorldType world) { return WorldData(world).MysteryBoxTime; }

        public void SetPlayerRewardedVideoFlag() { Player.HasGiftBefore = true; }
        #endregion

        #region purchases and boosters
        public bool HasPurchasedDropIncrease() { return Player.PurchasedDropIncrease; }
        public void SetPurchasedDropIncrease(bool value) { Player.PurchasedDropIncrease = value; }
        public bool HasPurchasedMoreMystery() { return Player.PurchasedMoreMysteryBooster; }
        /// <summary>
        /// Tiers are compared exactly, so a player on TierThree gets false here;
        /// HasPurchasedAllBoosters asks for TierFour.
        /// </summary>
        public bool HasPurchasedTierTwoBetterCratesIncrease() { return Player.BetterCrateType == BetterCrateType.TierTwo; }
        public bool HasPurchasedTierThreeBetterCratesIncrease() { return Player.BetterCrateType == BetterCrateType.TierThree; }
        public bool HasPurchasedTierFourBetterCratesIncrease() { return Player.BetterCrateType == BetterCrateType.TierFour; }

        public bool HasPurchasedAllBoosters()
        {
            return HasPurchasedDropIncrease() && HasPurchasedMoreMystery() && HasPurchasedTierFourBetterCratesIncrease();
        }

        // The ad service reads IsRemoveAds; callers persist the player data afterwards.
        public void EnableRemoveAds()
        {
            Player.RemoveAds = true;
            // The ad provider may be absent, and the banner is hidden only when one is registered.
            var adProvider = ServiceLocator.Instance.GetService<IAdProvider>();
            if (adProvider != null)
                adProvider.HideBanner();
        }
        public bool IsRemoveAds() { return Player.RemoveAds; }
        #endregion

        #region settings and timers
        public float GetCoolDownTime() { return Config(WorldType.First).coolDownTime; }

        public void SetTownSwitchBonus(WorldType world, bool value) { WorldData(world).HasTownSwitchBonus = value; }

        public bool GetLocalNotificationsEnabled() { return Player.LocalNotifications; }
        public void SetLocalNotificationsEnabled(bool value) { Player.LocalNotifications = value; }
        public bool GetIsAskForLocalNotification() { return Player.IsAskForLocalNotification; }

        /// <summary>
        /// Reads the IDataStore, so RegisterProvider has to have run before this.
        /// </summary>
        public float GetFasterCrateRemainigTime() { return dataStore.GetFloat(FASTER_CRATES_KEY); }
        public void SaveFasterCrateRemainingTime(float time) { dataStore.SetFloat(FASTER_CRATES_KEY, time); }

        public bool GetCanSpawnSpecialBuilding() { return canSpawnSpecialBuilding; }
        public void SetCanSpawnSpecialBuilding(bool value) { canSpawnSpecialBuilding = value; }

        /// <summary>
        /// Camera values are indexed by the land tier, so each array needs an entry for every tier.
        /// </summary>
        public float GetCameraSize(WorldType world) { return Config(world).cameraSizes[GetLandTier(world)]; }
        public float GetCameraXPosition(WorldType world) { return Config(world).cameraXPositions[GetLandTier(world)]; }
        public float GetCameraYPosition(WorldType world) { return Config(world).cameraYPositions[GetLandTier(world)]; }

        int GetLandTier(WorldType world)
        {
            var tiers = Config(world).landTierLevels;
            int level = GetRealPlayerLevel(world);
            int tier = 0;
            // landTierLevels[i] is the real level at which tier i starts. With {1, 5, 10}, real
            // level 7 gives tier 1 and level 10 gives tier 2.
            while (tier + 1 < tiers.Length && level >= tiers[tier + 1])
                tier++;
            return tier;
        }
        #endregion
    }
}
