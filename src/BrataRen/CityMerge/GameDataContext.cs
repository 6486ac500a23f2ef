/*
 * The game's binding context ("gamedata"): the controllers write what the views show here, each
 * value at its own path, and views and controllers read it back. <W> is a WorldType name (First,
 * Second); values with no <W> belong to the whole game.
 *   popups      info.{title,text,icon}, accumulated.{title,earned,watch,doubled}, transitions.area,
 *               newBuilding.{image,name}, mystery.{image,name,cost,title}, diamond.description
 *   player      world (active WorldType), hud.xp.<W>, hud.level.<W> (real level), hud.xpNormalised.<W>
 *               (fill of the level bar), hud.soft.<W>, hud.hard, hud.goldPerSec.<W>, doubleGold.remaining
 *   crates      crate.time, crate.faster, crate.timeNormalised, maxCrates, fasterCrates.{active,
 *               remaining,rewardedActive,slow,fast}, showTapHand
 *   shop        shop.type, shop.items (item paths shop.item.<i>, each with id, displayName, shopImage,
 *               level, cost, locked, affordable), shop.itemsAvailable, shop.giftBox.{cost,time},
 *               shop.rewardedState, shopNotification, dropIncrease.cost, store.items (item paths
 *               store.item.<i>, each with id and price)
 *   buttons     buttons.{sunsetUnlocked,sunsetArrow,sunsetFull,greenlandFull,shopBadge,removeAds,
 *               doubleGold,achievementBadge}, rewardedButton, townSwitch
 *   settings    game.sfx, game.bg, settings.{sound,music,notifications}
 * SetValue(path, value, world) keeps a per-town value at "<path>.<W>" and, for the active town, at
 * "<path>" too.
 */
using System.Collections.Generic;
using System.Linq;
using BrataRen.CityMerge;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.DataBinding.Core;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.Services.Store;

public class GameDataContext : DataContext
{
    public GameDataContext(string name) : base(name)
    {
    }

    DataProvider Data
    {
        get { return ServiceLocator.Instance.GetService<DataProvider>(); }
    }

    PlayerData Player
    {
        get { return Data.GetSingleData<PlayerData>(Consts.DEFAULT_PLAYER_DATA_PATH); }
    }

    /// <summary>
    /// From here on the player's experience and level (SetCurrPlayerExperience writes both), gold,
    /// diamonds and the double-gold time reach the context as they change.
    /// </summary>
    public void ListenUpdateEvent()
    {
        var dataProvider = Data;
        dataProvider.ExperienceChangeHandler += SetCurrPlayerExperience;
        dataProvider.SoftCurrencyChangeHandler += SetCurrPlayerSoftCurrency;
        dataProvider.HardCurrencyChangeHandler += SetCurrPlayerHardCurrency;
        ServiceLocator.Instance.GetService<StackableService>().OnTimeUpdate += remaining => SetValue("doubleGold.remaining", remaining);
    }

    public void SetValue(string path, bool value, WorldType world)
    {
        SetValue(path + "." + world, value);
        if (world == World.ActiveWorld)
            SetValue(path, value);
    }

    #region popups
    public void SetInfoPopup(string title, string text, string iconState)
    {
        SetValue("info.title", title);
        SetValue("info.text", text);
        SetValue("info.icon", iconState);
    }

    public void SetAccumulatedCurrencyPopup(string title, string earned, string watchAdText, string doubled)
    {
        SetValue("accumulated.title", title);
        SetValue("accumulated.earned", earned);
        SetValue("accumulated.watch", watchAdText);
        SetValue("accumulated.doubled", doubled);
    }

    public void SetAreaTransitionsPopup(string area)
    {
        SetValue("transitions.area", area);
    }

    public void SetDiscroveredBuilding(string shopImage, string displayName)
    {
        SetValue("newBuilding.image", shopImage);
        SetValue("newBuilding.name", displayName);
    }

    public void SetMysteryBoxPanel(string image, string name, string respinCost, string title)
    {
        SetValue("mystery.image", image);
        SetValue("mystery.name", name);
        SetValue("mystery.cost", respinCost);
        SetValue("mystery.title", title);
    }

    public void SetDiamondPopupDescription(string description)
    {
        SetValue("diamond.description", description);
    }
    #endregion

    #region player values
    public void SetWorld(WorldType world)
    {
        SetValue("world", world.ToString());
    }

    public void SetCurrPlayerExperience(int experience, WorldType world)
    {
        int level = Data.GetPlayerLevel(world);
        int levelStart = Data.GetExperienceRequired(level, world);
        int levelEnd = Data.HasReachedMaxLevel(world) ? levelStart : Data.GetExperienceRequired(level + 1, world);
        SetValue("hud.xp." + world, experience);
        SetValue("hud.level." + world, level + 1);
        SetValue("hud.xpNormalised." + world, levelEnd > levelStart ? (float)(experience - levelStart) / (levelEnd - levelStart) : 1f);
    }

    public void SetCurrPlayerSoftCurrency(double amount, WorldType world)
    {
        SetValue("hud.soft." + world, amount);
    }

    public void SetCurrPlayerHardCurrency(int amount)
    {
        SetValue("hud.hard", amount);
    }

    public void SetGoldPerSec(double goldPerSecond, WorldType world)
    {
        SetValue("hud.goldPerSec." + world, goldPerSecond);
    }

    public double GetCurrentGoldPerSecond(WorldType world)
    {
        return GetValue<double>("hud.goldPerSec." + world);
    }

    /// <summary>
    /// The same gold-per-second value as GetCurrentGoldPerSecond.
    /// </summary>
    public double GetNoGoldPerSecond(WorldType world)
    {
        return GetCurrentGoldPerSecond(world);
    }
    #endregion

    #region crate timer
    public void SetSpawnCrateTime(int secondsLeft, bool fasterCratesActive)
    {
        SetValue("crate.time", secondsLeft);
        SetValue("crate.faster", fasterCratesActive);
    }

    public void SetSpawnCrateTimeNormalised(float counter, float spawnTime)
    {
        SetValue("crate.timeNormalised", spawnTime > 0 ? System.Math.Min(counter / spawnTime, 1f) : 0f);
    }

    public void SetHasHitMaxCrates(bool hasHitMaxCrates)
    {
        SetValue("maxCrates", hasHitMaxCrates);
    }

    public void UpdateCrateTimerActive(bool active)
    {
        SetValue("fasterCrates.active", active);
    }

    public void UpdateCrateTimerRemaining(float remaining)
    {
        SetValue("fasterCrates.remaining", remaining);
    }

    public void UpdateCrateTimerRewardedActive(bool active)
    {
        SetValue("fasterCrates.rewardedActive", active);
    }

    /// <summary>
    /// The second town's crate time as it is (drop increase counted) and with faster crates.
    /// </summary>
    public void UpdateFasterCratesPopupSlowFastTexts()
    {
        float slow = Data.GetSingleData<GameConfig>("Data/second_world_data").crateSpawnTime;
        if (Data.HasPurchasedDropIncrease())
            slow /= 2;
        SetValue("fasterCrates.slow", slow + "s");
        SetValue("fasterCrates.fast", slow / 2 + "s");
    }
    #endregion

    #region shop and store lists
    public void UpdateShopBuildingList(BuildingType type)
    {
        UpdateAllShopDataForBuildingType(type);
    }

    /// <summary>
    /// The active town's buildings of that type, by level, as the shop list.
    /// </summary>
    public void UpdateAllShopDataForBuildingType(BuildingType type)
    {
        double gold = Data.GetPlayerSoftCurrency(World.ActiveWorld);
        var items = ShopBuildings(type).Select(b =>
        {
            double cost = Data.GetPurchaseCostOfBuildingId(b.id);
            bool locked = !Data.IsBuildingUnlocked(b.id);
            return (object)new { b.id, b.displayName, b.shopImage, b.level, cost, locked, affordable = !locked && cost <= gold };
        }).ToList();
        SetValue("shop.type", type.ToString());
        SetValue("shop.items", LoadObjectListIntoContext(items, "shop.item"));
    }

    public void SetItemsAvailableInShop(BuildingType type)
    {
        double gold = Data.GetPlayerSoftCurrency(World.ActiveWorld);
        SetValue("shop.itemsAvailable", ShopBuildings(type).Count(b => Data.IsBuildingUnlocked(b.id) && Data.GetPurchaseCostOfBuildingId(b.id) <= gold));
    }

    IEnumerable<BuildingVO> ShopBuildings(BuildingType type)
    {
        return Data.GetSingleData<BuildingData>("Data/Buildings/building_data").buildingData
            .Where(b => b.buildingType == type && b.worldType == World.ActiveWorld).OrderBy(b => b.level);
    }

    /// <summary>
    /// Every item of the store catalogue with the price the store gives for it.
    /// </summary>
    public void UpdateCurrencyStoreList()
    {
        var store = ServiceLocator.Instance.GetService<StoreProvider>();
        var items = Data.GetSingleData<Dictionary<string, PriceCurrency>>("Data/storeItems").Keys.Select(id =>
        {
            var item = store.GetStoreItemWithID(id);
            return (object)new { id, price = item == null ? string.Empty : item.priceText };
        }).ToList();
        SetValue("store.items", LoadObjectListIntoContext(items, "store.item"));
    }

    public void UpdateMysteryBoxData()
    {
        SetValue("shop.giftBox.cost", Data.GetMysteryBoxShopCost());
    }

    public void UpdateMisteryBoxReplenishTime(string time)
    {
        SetValue("shop.giftBox.time", time);
    }

    public void NextPlayerRewardedState()
    {
        SetValue("shop.rewardedState", GetValue<int>("shop.rewardedState") + 1);
    }

    public void SetDropIncreaseCost(string priceText)
    {
        SetValue("dropIncrease.cost", priceText);
    }
    #endregion

    #region buttons and states
    public void UpdateWorldButtons(bool secondWorldActive)
    {
        SetValue("buttons.sunsetUnlocked", secondWorldActive);
    }

    public void UpdateSunsetButtonAnimation(bool show)
    {
        SetValue("buttons.sunsetArrow", show);
    }

    public void UpdateSunsetIsFull(bool full)
    {
        SetValue("buttons.sunsetFull", full);
    }

    public void UpdateGreenlandIsFull(bool full)
    {
        SetValue("buttons.greenlandFull", full);
    }

    /// <summary>
    /// The currency-shop button shows a badge while a new booster waits to be seen.
    /// </summary>
    public void UpdateShopButton()
    {
        var dataStore = ServiceLocator.Instance.GetService<IDataStore>();
        SetValue("buttons.shopBadge", dataStore.GetBool(Consts.UNLOCK_MORE_MYSTERY_NOTIFICATION)
                                      || dataStore.GetBool(Consts.UNLOCK_FASTER_CRATES_NOTIFICATION));
    }

    /// <summary>
    /// The remove-ads button shows once the shop tutorial is done, until ads are removed.
    /// </summary>
    public void UpdateRemoveAdsButton()
    {
        SetValue("buttons.removeAds", !Data.IsRemoveAds() && ServiceLocator.Instance.GetService<IDataStore>().GetBool("Shop"));
    }

    public void UpdateDoubleGoldProductionActive(bool active)
    {
        SetValue("buttons.doubleGold", active);
    }

    public void UpdateAchievementUIState(bool canClaim)
    {
        SetValue("buttons.achievementBadge", canClaim);
    }

    public void UpdateSettingsMusicSoundButtons()
    {
        SetValue("settings.sound", Player.AudioEnabled);
        SetValue("settings.music", Player.MusicEnabled);
    }

    public void SetRewardedButtonState(string state)
    {
        SetValue("rewardedButton", state);
    }

    public void SetTownSwitchState(string state)
    {
        SetValue("townSwitch", state);
    }

    public void SetLocalNotificationsEnabled(bool enabled)
    {
        SetValue("settings.notifications", enabled);
    }

    public void SetSFXEnabled(bool enabled)
    {
        SetValue("game.sfx", enabled);
    }

    public void SetBGEnabled(bool enabled)
    {
        SetValue("game.bg", enabled);
    }
    #endregion
}
