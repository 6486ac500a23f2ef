/*
 * Controls the remove-ads purchase popup. The constructor gets the store and data services,
 * registers the controller under the popup's id and creates a purchase verifier. Its handlers
 * react to store results: a fetch shows the item's price or an error popup, a completed purchase
 * of the item id turns on the remove-ads flag, refreshes the button and saves player data, and a
 * failure shows an info popup. The purchase-complete, failure and fetch handlers close the loading
 * panel first.
 */
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.Trackers;
using BrataRen.CityMerge.UI.Views;
using BrataRen.Framework.Logger;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Store;
using BrataRen.Framework.UI;
using UnityEngine;
using BrataRen.DungeonRaiders.Shopping;

namespace BrataRen.CityMerge.UI
{
    public class RemoveAdsPanelController : IUIController
    {
        private UINavigationController navigationController;
        private RemoveAdsPanelView panelView;
        private GameDataContext gameDataContext;
        private DataProvider dataProvider;

        private RemoveAdsPanelController _fasterCratesController;

        /// <summary>
        /// Store id compared against purchased, restored and fetched items.
        /// </summary>
        private string itemId = "mergetown_removeads";

        private StoreProvider storeProvider;

        private PurchaseVerifier verifier;

        public RemoveAdsPanelController(UINavigationController navigationController, GameDataContext gameDataContext)
        {
            this.gameDataContext = gameDataContext;
            this.navigationController = navigationController;
            storeProvider = ServiceLocator.Instance.GetService<StoreProvider>();

            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();

            panelView = navigationController.GetRegisteredView<RemoveAdsPanelView>("remove_ads_popup");
            navigationController.RegisterController(this, "remove_ads_popup");

            verifier = new PurchaseVerifier();

            panelView.BindOnCloseButton(OnPanelClose);
            panelView.BindOnBuyRemoveAdsButton(OnRemoveAds);
        }

        private void OnPanelClose()
        {
            navigationController.CloseView(panelView.viewId);
        }

        private void OnRemoveAds()
        {
        }
        private bool ConfirmCallback(StoreItemData storeItem)
        {
            return true;
        }
        /// <summary>
        /// Records success and hides the loading panel, then hands the product and transaction id
        /// to backend verification.
        /// </summary>
        private void OnPurchaseComplete(StoreItemData product, string transactionId)
        {
            StoreFunnelTracker.Track("success");
            navigationController.CloseView(AppViews.LOADING_PANEL);
            VerifyPurchase(product, transactionId);
        }
        private void OnItemPurchaseFailure(StoreError storeError)
        {
            StoreFunnelTracker.Track("fail");
            navigationController.CloseView(AppViews.LOADING_PANEL);
            gameDataContext.SetInfoPopup("Purchase Failed!", "Sorry, purchase failed.", "off");
            navigationController.PushView(AppViews.INFO_PANEL, false);
        }
        /// <summary>
        /// Applies the purchase only when the product id matches the item id; the popup closes and
        /// true is returned for any product.
        /// </summary>
        private bool OnItemCompletePurchase(StoreItemData product)
        {
            if (product.id == itemId)
            {
                gameDataContext.SetInfoPopup("SUCCESS", "PURCHASED REMOVE ADS", "off");
                navigationController.PushView(AppViews.INFO_PANEL, false);

                dataProvider.EnableRemoveAds();
                gameDataContext.UpdateRemoveAdsButton();
                // Saves player data right after enabling the flag so the change is persisted.
                dataProvider.PersistSingleData<PlayerData>("Data/defaultPlayerData");
            }

            navigationController.CloseView(panelView.viewId);
            return true;
        }
        private void OnItemFetched(bool success)
        {
            navigationController.CloseView(AppViews.LOADING_PANEL);
            if (!success)
            {
                // On a failed fetch the popup closes and an error info popup is pushed in its
                // place.
                OnPanelClose();
                gameDataContext.SetInfoPopup("ERROR", "COULD NOT FETCH\nDATA FROM STORE", "off");
                navigationController.PushView(AppViews.INFO_PANEL, false);
            }
            else
            {
                Debug.Log("@@@ Restored items!");
                // UI - get gem price
                StoreItemData storeItem = storeProvider.GetStoreItemWithID(itemId);
                panelView.priceText.text = storeItem.priceText;
            }
        }

        private void ProcessRestoredItem(string restoredId)
        {
            Debug.Log("Resting items with id: " + restoredId);
            if (restoredId == itemId)
            {
                Debug.Log("Processing restored item with id: " + itemId);
                dataProvider.EnableRemoveAds();
                gameDataContext.UpdateRemoveAdsButton();
                dataProvider.PersistSingleData<PlayerData>("Data/defaultPlayerData");
            }
        }
        // Backend Verification
        private void VerifyPurchase(StoreItemData storeItem, string transactionId)
        {
            GGLogger.GetLogWriter(LogCatagories.Global).Info("VerifyPurchase");

            // The verifier reports through the callback; a false result flags the player through
            // TrackerPayload and a true one only logs. Neither result undoes the purchase.
            verifier.VerifyPurchase(storeItem, transactionId, (obj) =>
            {
                if (obj)
                {
                    GGLogger.GetLogWriter(LogCatagories.Global).Info("Purchase verified");
                }
                else
                {
                    TrackerPayload.MarkAsRevenueCheater();
                }
            });
        }

        public void OnViewAppear()
        {
            navigationController.CloseView(panelView.viewId);
        }

        public void OnViewDisappear()
        {

        }

    }
}
