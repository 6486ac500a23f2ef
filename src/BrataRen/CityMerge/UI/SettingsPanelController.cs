/*
 * Drives the settings panel: the constructor takes shared services from the service locator,
 * registers itself for the "settings_panel" view and wires the view's controls to private
 * handlers. Sound and music toggles flip a flag on the default player data, apply it to the game
 * data context, persist it and send a "ui" analytics event. OnFetchComplete turns a successful
 * store fetch into a restore request, and OnRestoreComplete maps each returned product id to
 * player-data flags, persists them, refreshes the progress indicator and marks tutorial steps done
 * before showing a result popup.
 */
using System;
using System.Collections.Generic;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.Tutorial;
using BrataRen.CityMerge.UI.Views;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.UI;
using UnityEngine.Events;

namespace BrataRen.CityMerge.UI
{
    public class SettingsPanelController : IUIController
    {
        private UINavigationController navigationController;
        private SettingsView panelView;

        private GameDataContext gameDataContext;
         private DataProvider dataProvider;

        private BrataRen.Framework.Services.Store.StoreProvider storeProvider;
        private BrataRen.Framework.Services.Analytics.AnalyticsService analytics;

        /// <summary>
        /// Raised during a restore for each crate tier product found, carrying the tier just
        /// written to the player data.
        /// </summary>
        public event OnBetterCratesPurchase OnBetterCratesPurchaseHandler;

        /// <summary>
        /// Must be assigned before a restore succeeds with item data, because RemoveTutorial calls
        /// it without a null check.
        /// </summary>
        public TutorialScriptLibrary TutorialScriptLibrary { get; set; }

        /// <summary>
        /// The view is looked up and the controller registered under the same "settings_panel" id;
        /// the services are fetched here, so they must already be registered with the locator.
        /// </summary>
        public SettingsPanelController(UINavigationController navigationController, GameDataContext gameDataContext)
        {
            this.gameDataContext = gameDataContext;
            this.navigationController = navigationController;
            storeProvider = ServiceLocator.Instance.GetService<BrataRen.Framework.Services.Store.StoreProvider>();
            panelView = navigationController.GetRegisteredView<SettingsView>("settings_panel");
            navigationController.RegisterController(this, "settings_panel");
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            analytics = ServiceLocator.Instance.GetService<BrataRen.Framework.Services.Analytics.AnalyticsService>();

            panelView.BindOnCloseButton(OnPanelClose);
            panelView.BindOnSoundToggle(ToggleSound);
            panelView.BindOnMusicToggle(ToggleMusic);
            panelView.BindOnLocalNotificationsEnabled(ToggleLocalNotifications);
            panelView.BindOnRestorePurchases(OnRestorePurchases);
        }

        /// <summary>
        /// Writes the new state to both the data provider and the game data context so the stored
        /// and displayed settings agree.
        /// </summary>
        private void ToggleLocalNotifications(bool enabled)
        {
            dataProvider.SetLocalNotificationsEnabled(enabled);
            gameDataContext.SetLocalNotificationsEnabled(enabled);
        }

        private void OnRestorePurchases()
        {
        }

        /// <summary>
        /// On failure closes the loading panel and this panel and shows an error popup; on success
        /// changes the popup text to a wait message and starts the restore, which finishes in
        /// OnRestoreComplete.
        /// </summary>
        private void OnFetchComplete(bool success)
        {
            if (!success)
            {
                navigationController.CloseView("loading_panel");
                OnPanelClose();
                gameDataContext.SetInfoPopup("ERROR", "COULD NOT FETCH\nDATA FROM STORE", "off");
                navigationController.PushView("info_panel", false);
            }
            else
            {
                
                
                gameDataContext.SetInfoPopup("PLEASE WAIT", "RESTORING PURCHASES", "off");
                storeProvider.RestorePurchases(OnRestoreComplete);
            }
        }

        /// <summary>
        /// Marks tutorial steps as done in the data store and reports two tutorial scripts
        /// complete, so a player who restored purchases skips them.
        /// </summary>
        private  void RemoveTutorial()
        {
            var db = ServiceLocator.Instance.GetService<IDataStore>();
            db.SetBool("Stepfff", true);
            db.SetBool("OpenSecondCrate", true);
            
            db.SetBool("Welcome",true);
             TutorialScriptLibrary.OnTutorialComplete("TapUICrate_completed");
             TutorialScriptLibrary.OnTutorialComplete("Shop_completed");
            
        }

        private void OnRestoreComplete(bool success, StoreItemData[] storeItemDatas)
        {
            // Closed first, whatever the outcome, so neither popup appears over the loading panel.
            navigationController.CloseView("loading_panel");
            if (!success)
            {
                gameDataContext.SetInfoPopup("SORRY!", "RESTORE PURCHASES FAILED!", "off");
                navigationController.PushView("info_panel", false);
            }

            else
            {
                // A null array skips parsing and the tutorial steps but still shows the success
                // popup.
                if (storeItemDatas != null)
                {
                    // loop through the restored item data and parse the purchases
                    foreach (var itemData in storeItemDatas)
                    {
                        // Ids are compared with exact, case-sensitive equality; an id that matches
                        // no branch still reaches the persist and indicator steps at the end of
                        // the loop.
                        if (itemData.id.Equals("permanent_crate_2x"))
                        {
                            // Every crate or booster product also enables ad removal.
                            dataProvider.SetPurchasedDropIncrease(true);
                            dataProvider.EnableRemoveAds();
                        }
                        else if (itemData.id.Equals("permanent_mystery_chance"))
                        {
                            var playerData = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null);
                            playerData.PurchasedMoreMysteryBooster = true;
                            dataProvider.EnableRemoveAds();
                        }
                        else if (itemData.id.Equals("permanent_crate_tier2"))
                        {
                            var playerData = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null);
                            // Tier products overwrite BetterCrateType, so when several are
                            // restored the last one in the array wins; for example tier3 followed
                            // by tier2 leaves TierTwo.
                            playerData.BetterCrateType = BetterCrateType.TierTwo;
                            dataProvider.EnableRemoveAds();

                            if (OnBetterCratesPurchaseHandler != null)
                                OnBetterCratesPurchaseHandler(playerData.BetterCrateType);
                        }
                        else if (itemData.id.Equals("permanent_crate_tier3"))
                        {
                            var playerData = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null);
                            playerData.BetterCrateType = BetterCrateType.TierThree;
                            dataProvider.EnableRemoveAds();

                            if (OnBetterCratesPurchaseHandler != null)
                                OnBetterCratesPurchaseHandler(playerData.BetterCrateType);
                        }
                        else if (itemData.id.Equals("permanent_crate_tier4"))
                        {
                            var playerData = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null);
                            playerData.BetterCrateType = BetterCrateType.TierFour;
                            dataProvider.EnableRemoveAds();

                            if (OnBetterCratesPurchaseHandler != null)
                                OnBetterCratesPurchaseHandler(playerData.BetterCrateType);
                        }
                        else if (itemData.id.Equals("mergetown_removeads"))
                        {
                            dataProvider.EnableRemoveAds();
                            // Only the remove-ads product refreshes the remove-ads button here.
                            gameDataContext.UpdateRemoveAdsButton();
                        }
                        // Saved inside the loop, once per restored item, so each item's change is
                        // persisted before the next one is parsed.
                        dataProvider.PersistSingleData<PlayerData>("Data/defaultPlayerData");
                        
                        // This cast throws if the navigation controller is not a
                        // MergeCityNavigationController.
                        MergeCityNavigationController controller =
                            (MergeCityNavigationController) navigationController;
                        controller.CheckProgressButtonIndicatorState();
                    }
                    
                    // Runs once after all items, whenever the store returned an array, even an
                    // empty one.
                    RemoveTutorial();
                }

                gameDataContext.SetInfoPopup("SUCCESS!", "ITEMS RESTORED!", "off");
                navigationController.PushView("info_panel", false);
            }
        }

        private void OnPanelClose()
        {
            navigationController.CloseView(panelView.viewId);
        }

        /// <summary>
        /// Reads the player data, inverts AudioEnabled, applies and persists it, then logs the new
        /// state; for example audio that was on becomes off and the event type is "sound_off".
        /// </summary>
        private void ToggleSound()
        {
            var playerData = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null);
            playerData.AudioEnabled = !playerData.AudioEnabled;
            gameDataContext.SetSFXEnabled(playerData.AudioEnabled);


            dataProvider.PersistData("Data/defaultPlayerData", playerData);


            string type = playerData.AudioEnabled ? "sound_on" : "sound_off";
            string category = "ui";
            Dictionary<string, string> eventData = new Dictionary<string, string>()
            {
                {"type", type},
                {"screen", "settings"},
            };
            analytics.TrackEvent(category, eventData);

            gameDataContext.UpdateSettingsMusicSoundButtons();
        }

        /// <summary>
        /// Same sequence as ToggleSound, applied to MusicEnabled and the background music setting.
        /// </summary>
        private void ToggleMusic()
        {
            var playerData = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null);
            playerData.MusicEnabled = !playerData.MusicEnabled;
            gameDataContext.SetBGEnabled(playerData.MusicEnabled);

            dataProvider.PersistData("Data/defaultPlayerData", playerData);

            string type = playerData.MusicEnabled ? "music_on" : "music_off";
            string category = "ui";
            Dictionary<string, string> eventData = new Dictionary<string, string>()
            {
                {"type", type},
                {"screen", "settings"},
            };
            analytics.TrackEvent(category, eventData);

            gameDataContext.UpdateSettingsMusicSoundButtons();
        }

        /// <summary>
        /// Each time the panel opens, the sound and music buttons are refreshed and the restore
        /// purchases button is hidden.
        /// </summary>
        public void OnViewAppear()
        {
            gameDataContext.UpdateSettingsMusicSoundButtons();
            panelView.restorePurchases.gameObject.SetActive(false);
        }

        public void OnViewDisappear()
        {

        }
    }
}
