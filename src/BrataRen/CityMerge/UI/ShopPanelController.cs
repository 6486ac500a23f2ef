/*
 * Runs both shop panels, one per world, from a single controller: the view at index 0 serves the
 * first world and index 1 the other, and CurrentPanel, CrateSpawnController and
 * GiftBoxReplenishController all pick by the active world's numeric value. Buying an item checks
 * the unlock state, land and gold, then spawns a crate and refreshes the current tab; a rewarded
 * purchase does the same after an ad completes, without spending gold. The mystery box spawns a
 * gift crate when the active world's replenish model is ready. Tab toggles store the chosen
 * building type so later refreshes show the same tab.
 */
using System.Collections.Generic;
using Game.Scripts.Controllers;
using Game.Scripts.Controllers.GAchievement;
using Game.Scripts.Data.GAchievement;
using BrataRen.CityMerge.Audio;
using BrataRen.CityMerge.Controllers;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.Trackers;
using BrataRen.CityMerge.UI.Views;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.Logger;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrataRen.CityMerge.UI
{
    public class ShopPanelController : IUIController
    {
        private readonly DataProvider dataProvider;
        private readonly GameDataContext gameDataContext;
        /// <summary>
        /// Indexed by the active world's numeric value, so the array order must match the world
        /// type order.
        /// </summary>
        private readonly World[] _worlds;
        
        private UINavigationController navigationController;
        /// <summary>
        /// Holds two entries, one per world; a world value of 2 or more would index past the end.
        /// </summary>
        private ShopPanelView[] shopPanelViews;
        /// <summary>
        /// Kept across openings, so the shop reopens on the last chosen tab; starts on Residential.
        /// </summary>
        private BuildingType currentTab = BuildingType.Residential;
        /// <summary>
        /// Captured from the first panel at construction and written back to whichever panel
        /// closes.
        /// </summary>
        private Vector2 scrollViewInitPos;

        /// <summary>
        /// Resolved on every access, so a world switch takes effect without rebinding anything.
        /// </summary>
        private CrateSpawnController CrateSpawnController
        {
            
            get { return _worlds[(int) World.ActiveWorld].CrateSpawnController; }
        }

        /// <summary>
        /// Set just before a rewarded video is requested and cleared at the end of its completion
        /// callback.
        /// </summary>
        public static bool IsWatchingRewardingVideo;

        public ShopPanelController(GameDataContext gameDataContext, World[] worlds)
        {
            this.gameDataContext = gameDataContext;
            _worlds = worlds;
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            // Found in the scene rather than passed in, so a UINavigationController must exist
            // when this is constructed.
            navigationController = Object.FindObjectOfType<UINavigationController>();

            shopPanelViews = new ShopPanelView[2];
            const string firstView = "shop_panel_view";
            shopPanelViews[0] = navigationController.GetRegisteredView<ShopPanelView>(firstView);
            const string secondView = "shop_panel_view_Second";
            shopPanelViews[1] = navigationController.GetRegisteredView<ShopPanelView>(secondView);
            // Both views share this controller, so OnViewAppear and OnViewDisappear run for either
            // one and use CurrentPanel to tell them apart.
            navigationController.RegisterController(this, firstView);
            navigationController.RegisterController(this, secondView);

            BindTabButtonHandlers();

            scrollViewInitPos = shopPanelViews[0].scrollViewContent.anchoredPosition;
        }

        /// <summary>
        /// The same handlers are bound on both panels; each acts on the active world's data, not on
        /// the panel that raised it.
        /// </summary>
        private void BindTabButtonHandlers()
        {
            foreach (var shopPanel in shopPanelViews)
            {
                shopPanel.BindResidentialButtonHandler(OnResidentialTabPressed);
                shopPanel.BindServicesButtonHandler(OnServicesTabPressed);
                shopPanel.BindCommercialButtonHandler(OnCommercialButtonPressed);
                shopPanel.BindCloseButtonHandler(OnCloseButtonPressed);
                shopPanel.BindOnItemClickedHandler(OnShopItemClicked);
                shopPanel.BindOnItemRewardedClickedHandler(OnShopRewardedClicked);
                shopPanel.BindOnMysterBoxClickedHandler(OnMysteryBoxClicked);
            }
        }

        /// <summary>
        /// Checks land using the first residential building as the reference and spawns only when
        /// the gift box model is ready to claim; if it is not ready, the click does nothing and
        /// shows no popup.
        /// </summary>
        private void OnMysteryBoxClicked()
        {
            var buildingRes = dataProvider.GetBuildingById("residential_0");
            int cost = dataProvider.GetMysteryBoxShopCost();
            
            
            if (CrateSpawnController.CanSpawnBuilding(buildingRes, true))
            {
                var model = GiftBoxReplenishController;
                
                
                
                if (model.ReadyForClaim)
                {
                    CrateSpawnController.SpawnCrate(buildingRes, true, DataProvider.GIFT_BOX_SHOP_ID, false);
                    model.ClaimMisteryBox();
                    dataProvider.SetPlayerRewardedVideoFlag();

                    gameDataContext.SetInfoPopup("SUCCESS!", "You just received your free\n" +
                                                             "gift box. Come back\n" +
                                                             "later for another!",
                        "onGift");

                    navigationController.PushView("info_panel", true);
                }
            }
            else
            {
                gameDataContext.SetInfoPopup("SORRY!", "NOT ENOUGH LAND!", "off");
                navigationController.PushView("info_panel", false);
            }
        }

        public GiftBoxReplenishController GiftBoxReplenishController
        {
            get { return _worlds[(int) World.ActiveWorld].GiftBoxReplenishController; }
        }

        /// <summary>
        /// The building id is read from the data-binding context at the item's ContextPath plus
        /// ".id"; a locked building is only logged, with no popup.
        /// </summary>
        private void OnShopItemClicked(ShopItemController itemController)
        {
            string buildingId = gameDataContext.GetValue<string>(itemController.ContextPath + ".id");

            if (!dataProvider.IsBuildingUnlocked(buildingId))
            {
                GGLogger.GetLogWriter("Global")
                    .Info(string.Format("This building has not been unlocked. Can't build. {0}", buildingId));
                return;
            }

            GGLogger.GetLogWriter("Global").Info(string.Format("Attempting to purchase the item with id: {0}", buildingId));
            var data = dataProvider.GetBuildingDataById(buildingId);

            // if there is room, build the building and remove a certain amount of gold from the player's balance
            if (CrateSpawnController.CanSpawnBuilding(data, true))
            {
                //  拿到花费
                var price = dataProvider.GetPurchaseCostOfBuildingId(data.id);
                
                // Gold is checked and spent against the active world's balance; land is checked
                // first so a full board never costs gold.
                var result = dataProvider.SpendGold(price, World.ActiveWorld);

                if (result)
                {
                    // The crate id comes from the building's crate data, unlike rewarded spawns,
                    // which use the movie box id.
                    CrateSpawnController.SpawnCrate(data, true, dataProvider.GetCrateDataForBuildingType(data).id, true);
                    // The purchase count is raised before the tab refresh, so the refreshed tab
                    // sees the new count.
                    dataProvider.AddBuildingIdPurchaseCount(data.id, 1);
                    AudioController.Inst.PlayEffect("goldSpend", false);
                    UpdateTabData();

                    // The level is reported one-based: a level 0 building is tracked as level 1.
                    EconomyTracker.SpendSoftCurrency(data.buildingType, data.id, data.level + 1, price);
                    AchievementManager.Instance.Update(AchievementType.Buy, World.ActiveWorld, 1, "native");
                }
                else
                {
                    gameDataContext.SetInfoPopup("SORRY!", "NOT ENOUGH GOLD!", "off");
                    navigationController.PushView("info_panel", false);
                }
            }
            else
            {
                // say we can't a building with the provided id
                gameDataContext.SetInfoPopup("SORRY!", "NOT ENOUGH LAND!", "off");
                navigationController.PushView("info_panel", false);
            }
        }

        /// <summary>
        /// Same unlock and land checks as a gold purchase, but the crate is paid for by watching a
        /// rewarded video.
        /// </summary>
        private void OnShopRewardedClicked(ShopItemController itemController)
        {
            string buildingId = gameDataContext.GetValue<string>(itemController.ContextPath + ".id");

            if (!dataProvider.IsBuildingUnlocked(buildingId))
            {
                GGLogger.GetLogWriter("Global")
                    .Info(string.Format("This building has not been unlocked. Can't build. {0}", buildingId));
                return;
            }

            GGLogger.GetLogWriter("Global").Info(string.Format("Attempting to purchase the item with id: {0}", buildingId));
            var data = dataProvider.GetBuildingDataById(buildingId);

            // if there is room, build the building and remove a certain amount of gold from the player's balance
            if (CrateSpawnController.CanSpawnBuilding(data, true))
            {
                // If the ad manager is already processing, the click is ignored with no popup; if
                // no video can be shown, the error panel is pushed instead.
                if (!CityMergeServices.GetAdManager().IsProcessing())
                {
                    if (CityMergeServices.GetAdManager().CanShowRewardedVideo())
                    {
                        IsWatchingRewardingVideo = true;
                        // Everything in this callback runs only when the ad manager invokes it;
                        // land was checked before the video and is not checked again before the
                        // spawn.
                        CityMergeServices.GetAdManager().ShowRewardedVideo(delegate
                        {
                            CrateSpawnController.SpawnCrate(data, true, DataProvider.MOVIE_BOX_SPAWN_ID, true);
                            dataProvider.AddBuildingIdPurchaseCount(data.id, 1);
                            UpdateTabData();
                            // Closes the shop before the reward popup is shown.
                            navigationController.CloseView(CurrentPanel().viewId);
                            gameDataContext.SetInfoPopup("SUCCESS!",
                                "You just received your \n" + " FREE " + data.displayName, "onMovie");
                            navigationController.PushView("info_panel", true);
                            gameDataContext.NextPlayerRewardedState();

                            // The analytics event is sent when the info popup is closed, not when
                            // the reward is granted.
                            InfoPanelController.Instance.AddCloseEventHandler(() =>
                            {
                                var analytics = ServiceLocator.Instance.GetService<AnalyticsService>();

                                //  事件名
                                string eventTypeReward = "rewarded_building_success";
                                string screenReward = "rewarded_building_popup";

                                Dictionary<string, string> eventData = new Dictionary<string, string>()
                                {
                                    {"type", eventTypeReward},
                                    {"screen", screenReward},
                                };
                                analytics.TrackEvent("ui", eventData);
                            });
                            IsWatchingRewardingVideo = false;
                        });
                    }
                    else
                    {
                        navigationController.PushView("error_panel", false);
                    }
                }
            }
            else
            {
                gameDataContext.SetInfoPopup("SORRY!", "NOT ENOUGH LAND!", "off");
                navigationController.PushView("info_panel", false);
            }
        }

        /// <summary>
        /// Refreshes the shop data for the last chosen tab.
        /// </summary>
        private void UpdateTabData()
        {
            gameDataContext.UpdateAllShopDataForBuildingType(currentTab);
        }

        /// <summary>
        /// The same refresh runs whether the toggle turns on or off.
        /// </summary>
        private void OnResidentialTabPressed(bool isOn)
        {
            gameDataContext.UpdateAllShopDataForBuildingType(BuildingType.Residential);
            currentTab = BuildingType.Residential;
        }

        private void OnServicesTabPressed(bool isOn)
        {
            gameDataContext.UpdateAllShopDataForBuildingType(BuildingType.Service);
            currentTab = BuildingType.Service;
        }

        private void OnCommercialButtonPressed(bool isOn)
        {
            gameDataContext.UpdateAllShopDataForBuildingType(BuildingType.Commercial);
            currentTab = BuildingType.Commercial;
        }

        private void OnCloseButtonPressed()
        {
            navigationController.CloseView(CurrentPanel().viewId);
        }

        /// <summary>
        /// Clears the new-item flag for the active world's generator and hides the shop
        /// notification for every other world, then refreshes the mystery box, the current tab and
        /// the gift box state for the current panel.
        /// </summary>
        public void OnViewAppear()
        {
            foreach (var world in _worlds)
            {
                if (world.Type == World.ActiveWorld)
                    world.SoftCurrGenController.HasNewItemInShop = false;
                else
                    world.SoftCurrGenController.HideShopNotification();
            }

            gameDataContext.UpdateMysteryBoxData();
            gameDataContext.UpdateAllShopDataForBuildingType(currentTab);
            GiftBoxReplenishController.OnViewOpened(CurrentPanel());

            GGLogger.GetLogWriter("Global").Info(CurrentPanel().viewId + " appeared");
        }

        /// <summary>
        /// Chooses the view by the active world's numeric value, so it follows world switches.
        /// </summary>
        public ShopPanelView CurrentPanel()
        {
            return shopPanelViews[(int) World.ActiveWorld];
        }

        /// <summary>
        /// Resets the scroll position before telling the gift box model that the view closed; the
        /// reset uses the position saved from the first panel.
        /// </summary>
        public void OnViewDisappear()
        {
            GGLogger.GetLogWriter("Global").Info(CurrentPanel().viewId + " disappeared");

            CurrentPanel().scrollViewContent.anchoredPosition = scrollViewInitPos;
            GiftBoxReplenishController.OnViewClosed();
        }
    }
}
