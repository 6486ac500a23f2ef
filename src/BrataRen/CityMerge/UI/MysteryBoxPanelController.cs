/*
 * Runs the mystery or gift box popup: it spins for a fixed time, rolls a building from the box's
 * crate, shows the result and, when the view goes away, turns the box entity into that building.
 * Callers hand over the entity with PassBuildingEntity and a result callback with SetCallBack
 * before the view appears; OnViewAppear then starts the first spin, and RollBox, scheduled by
 * StarSpinning, fills in the result. A rewarded video grants another spin through the same path,
 * using the same load-handler and five-second timeout pattern as the faster-crates popup.
 */
using Entitas;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.UI.Views;
using BrataRen.CityMerge.Trackers;
using BrataRen.Framework.Services;
using BrataRen.Framework.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using BrataRen.CityMerge.WorldArea;
using BrataRen.CityMerge.Audio;
using BrataRen.Framework.Services.Analytics;
using UnityEngine;
using Color = UnityEngine.Color;

namespace BrataRen.CityMerge.UI
{
    public class MysteryBoxPanelController : IUIController
    {
        /// <summary>
        /// Seconds per spin: it sets the delay before RollBox, the length of the sound tween and
        /// the value passed with each played effect.
        /// </summary>
        public const float spinningAnimationLength = 1.5f;
        private UINavigationController navigationController;
        private MysteryBoxPanelView panelView;
        private GameDataContext gameDataContext;
        private DataProvider dataProvider;
        private Entity buildingEntity;
        private BuildingVO building;
        /// <summary>
        /// Last rolled building id, passed to the data provider on the next roll; cleared when a
        /// new entity is passed in and when the view disappears.
        /// </summary>
        private string previousBuildingId;
        /// <summary>
        /// Receives the spawn result; dropped on disappear, so each opening needs a fresh
        /// SetCallBack.
        /// </summary>
        private Action<bool, BuildingVO, Entity, string> callback;

        public bool hasRespinned;
        private string _title;
        /// <summary>
        /// Set by UpdateMysteryBoxUi from the crate id; the analytics labels in OnPanelClose and
        /// OnRewarded read it, and it is already set once the view has appeared.
        /// </summary>
        private bool _isMysteryBox;

        public MysteryBoxPanelController(UINavigationController navigationController, GameDataContext gameDataContext)
        {
            this.navigationController = navigationController;
            this.gameDataContext = gameDataContext;

            panelView = navigationController.GetRegisteredView<MysteryBoxPanelView>("mystery_panel");
            navigationController.RegisterController(this, "mystery_panel");

            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();

            panelView.BindOnCloseButton(OnPanelClose);
            panelView.BindOnRewardedButton(OnRewarded);
        }

        private void OnPanelClose()
        {
            // Drops any pending video-load handler so a late load cannot start a video for a
            // closed popup.
            CityMergeServices.GetAdManager().RemoveLoadVideoEventHandler();
            const string type = AnalyticsEvents.UI;
            var takeLabel = _isMysteryBox ? "mystery_box_take" : "gift_box_take" ;
            var analytics = ServiceLocator.Instance.GetService<AnalyticsService>();
            analytics.TrackEvent(type, new Dictionary<string, string>()
            {
                {"type", takeLabel},
                {"screen", takeLabel + "_popup"}
            });
            navigationController.CloseView(panelView.viewId);
        }

        private void OnRespin()
        {
            int price = dataProvider.GetMysteryBoxRespinCost(buildingEntity.mysteryBox.crateId);

            if (dataProvider.HasHardCurrency(price))
            {
                hasRespinned = true;
                dataProvider.SpendHardCurrency(price);
                ActivateSpinningOnPanel();
                StarSpinning();
            }
            else
            {
                navigationController.PushView("currency_redirect_shop_view", false);
                StoreFunnelTracker.screen = "mystery_panel";
            }
        }

        private void OnGiveReward()
        {
            // The reward is one more spin: the result is hidden again and a new building is
            // rolled.
            ActivateSpinningOnPanel();
            StarSpinning();
        }

        private void OnRewarded()
        {
            Debug.Log("pressed rewarded button from mysteryBox");
            
            if (!CityMergeServices.GetAdManager().IsProcessing())
            {
                if (CityMergeServices.GetAdManager().CanShowRewardedVideo())
                {
                    CityMergeServices.GetAdManager().ShowRewardedVideo(OnGiveReward);
                }
                else
                {
                    gameDataContext.SetRewardedButtonState("loadingVideo");

                    LeanTween.delayedCall(5f, ChangeRewardedState);
                    CityMergeServices.GetAdManager().RemoveLoadVideoEventHandler();
                    CityMergeServices.GetAdManager().LoadVideoEventHandler += () =>
                    {
                        CityMergeServices.GetAdManager().RemoveLoadVideoEventHandler();

                        gameDataContext.SetRewardedButtonState("watchRewarded");
                        CityMergeServices.GetAdManager().ShowRewardedVideo(OnGiveReward);
                    };
                }
            }
            // This tracking runs on every tap, including taps ignored because the ad manager was
            // busy.
            var analytics = ServiceLocator.Instance.GetService<AnalyticsService>();
            const string type = AnalyticsEvents.UI;
            var rewardedBtn = _isMysteryBox ? "mystery_box" : "gift_box";
            analytics.TrackEvent(type, new Dictionary<string, string>()
            {
                {"type", "rewarded_" + rewardedBtn},
                {"screen", rewardedBtn}
            });
        }

        private void ChangeRewardedState()
        {
            if (CityMergeServices.GetAdManager().HasLoadVideoEventHandler())
            {
                navigationController.PushView(AppViews.ERROR_PANEL, false);
                CityMergeServices.GetAdManager().RemoveLoadVideoEventHandler();
                gameDataContext.SetRewardedButtonState("watchRewarded");
            }
        }

        private void ActivateSpinningOnPanel()
        {
            panelView.spinning.SetActive(true);
            panelView.houseImage.SetActive(false);
            panelView.lockButton2.gameObject.SetActive(false);
            panelView.watchAdsText.gameObject.SetActive(true);
            // Hiding the close button and rewarded container keeps the player from closing or
            // asking for another spin mid-roll; ShowUIResult turns them back on.
            panelView.closeButton.gameObject.SetActive(false);
            panelView.rewardedContainer.gameObject.SetActive(false);
            // Runs before SetMysteryBoxPanel below because it sets _title, which that call
            // displays.
            UpdateMysteryBoxUi();

            gameDataContext.SetMysteryBoxPanel(string.Empty, "Spinning...", string.Empty, _title);
        }

        private void UpdateMysteryBoxUi()
        {
            // A crate counts as a mystery box only for the two mystery spawn ids; any other crate
            // id is styled as a gift box.
            _isMysteryBox = buildingEntity.mysteryBox.crateId == DataProvider.MYSTERY_BOX_SPAWN_ID ||
                            buildingEntity.mysteryBox.crateId == DataProvider.MYSTERY_BOX_SPAWN_ID2;
            
            _title = _isMysteryBox ? "MYSTERY BOX" : "GIFT BOX";
            
            ColorUtility.TryParseHtmlString(_isMysteryBox ? "#2D90ECFF": "#D42D55FF", out var newTextColor);
            panelView.ribbon.color = newTextColor;

            panelView.title.fontSize = _isMysteryBox ? 70 : 90;
        }

        public void OnViewAppear()
        {
            gameDataContext.SetRewardedButtonState("watchRewarded");
            ActivateSpinningOnPanel();
            StarSpinning();
        }

        private void StarSpinning()
        {
            // Starts below any tween value so the first frame, at 0, plays a sound.
            int previousValue = -1;
            LeanTween.delayedCall(spinningAnimationLength, RollBox);
            // Tweening 0 to 15 and sounding on each new even whole value gives at most eight
            // clicks (0, 2, ..., 14) over the spin; a long frame that jumps past an even value
            // skips its click.
            LeanTween.value(0, 15, spinningAnimationLength)
                .setOnUpdate((float value) =>
                {
                    int roundedVal = (int)value;
                    if(roundedVal%2 == 0 && previousValue != roundedVal) {
                        previousValue = roundedVal;
                        AudioController.Inst.PlayEffect("goldGain", false, spinningAnimationLength);
                    }
                });
        }

        public void OnViewDisappear()
        {
            // Resets roll state so the next box starts without a previous result.
            previousBuildingId = string.Empty;
            // Applies the rolled building here; the guard in SpawnSelectedBuilding keeps this to
            // one spawn per entity even if the view disappears again.
            SpawnSelectedBuilding();
            callback = null;
            hasRespinned = false;
        }

        public void PassBuildingEntity(Entity ent, WorldType worldType)
        {
            buildingEntity = ent;
            previousBuildingId = string.Empty;
        }

        public void SetCallBack(Action<bool, BuildingVO, Entity, string> callback)
        {
            this.callback = callback;
        }

        public void RollBox()
        {
            string rolledBuildingId = dataProvider.ChooseRandomBuildingFromMysteryBox(buildingEntity.mysteryBox.crateId, previousBuildingId, World.ActiveWorld);
            previousBuildingId = rolledBuildingId;
            Debug.Log("---+++ *" + rolledBuildingId);

            // Base residential ids for both worlds; purchased crate tiers upgrade rolls that land
            // on these.
            var normalItems = new List<string>
            {
                BuildingNames.RESIDENTIAL_0,
                BuildingNames.RESIDENTIAL_1,
                BuildingNames.SUNSET_RESIDENTIAL_0,
                BuildingNames.SUNSET_RESIDENTIAL_1,
            };

            //Better Crates Decorations Level 4 (Fifth shop item)
            if (dataProvider.HasPurchasedTierFourBetterCratesIncrease())
            {
                normalItems.Add(BuildingNames.RESIDENTIAL_2);
                normalItems.Add(BuildingNames.SUNSET_RESIDENTIAL_2);
            }

            // Tier three lifts an empty or base roll to level 2 of the active world, City or
            // otherwise sunset.
            if (dataProvider.HasPurchasedTierThreeBetterCratesIncrease()) {
                //Gift Houses (Lite)
                if (string.IsNullOrEmpty(rolledBuildingId) || normalItems.Contains(rolledBuildingId)) {
                    rolledBuildingId = (World.ActiveWorld == WorldType.City) ? BuildingNames.RESIDENTIAL_2 : BuildingNames.SUNSET_RESIDENTIAL_2;
                }
            }

            //Better Crates Decorations Level 5 (6th shop item)
            if (dataProvider.HasPurchasedTierFourBetterCratesIncrease())
            {
                //Gift Houses (Pro)
                if (string.IsNullOrEmpty(rolledBuildingId) || normalItems.Contains(rolledBuildingId)) {
                    // Tier four runs after tier three and its list now holds the level 2 ids, so
                    // with both tiers a City roll of RESIDENTIAL_0 becomes RESIDENTIAL_2 and then
                    // RESIDENTIAL_3; with only tier four it goes straight to level 3. Rolls
                    // outside the list are never changed.
                    rolledBuildingId = (World.ActiveWorld == WorldType.City) ? BuildingNames.RESIDENTIAL_3 : BuildingNames.SUNSET_RESIDENTIAL_3;
                }
            }

            building = dataProvider.GetBuildingById(rolledBuildingId);
            ShowUIResult();

            // track respin
            if (hasRespinned) {
                // Recorded only when hasRespinned is set; the reported level is the rolled
                // building's level plus one.
                int costSize = dataProvider.GetMysteryBoxRespinCost(buildingEntity.mysteryBox.crateId);
                EconomyTracker.TrackGemSpendForRespin(building.buildingType, building.id, building.level + 1, costSize);
            }
        }

        private void ShowUIResult()
        {
            panelView.spinning.SetActive(false);
            panelView.houseImage.SetActive(true);
            panelView.closeButton.gameObject.SetActive(true);
            panelView.rewardedContainer.gameObject.SetActive(true);

            // A max-level result shows lockButton2 in place of the watch-ads text.
            if (dataProvider.IsChosenMaxBuildingFromMysteryBox(buildingEntity.mysteryBox.crateId, building.id))
            {
                panelView.lockButton2.gameObject.SetActive(true);
                panelView.watchAdsText.gameObject.SetActive(false);
            }
            else
            {
                panelView.lockButton2.gameObject.SetActive(false);
                panelView.watchAdsText.gameObject.SetActive(true);
            }
            // The third value is this crate's respin cost, shown as text.
            gameDataContext.SetMysteryBoxPanel(building.shopImage, building.displayName, dataProvider.GetMysteryBoxRespinCost(buildingEntity.mysteryBox.crateId).ToString(), _title);
            AudioController.Inst.PlayEffect("landUnlocked", false, spinningAnimationLength);
        }

        public void SpawnSelectedBuilding()
        {
            // Returns without acting if nothing was passed or rolled, or if the entity's mystery
            // box was already removed; removing the component below makes this guard stop any
            // later call, so each entity spawns at most once.
            if (buildingEntity == null || building == null || !buildingEntity.hasMysteryBox)
            {
                return;
            }

            buildingEntity.RemoveMysteryBox();
            building.AddBuildingProperties(buildingEntity, false);
            // The callback is optional; true and the effect id are passed as given.
            callback?.Invoke(true, building, buildingEntity, "mysteryOpenFX");
        }
    }
}
