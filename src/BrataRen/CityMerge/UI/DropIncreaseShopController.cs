/*
 * Sells the single permanent_crate_2x drop increase product. Opening the view pushes a loading
 * panel and fetches store items. A successful fetch shows the product's store price; a failed one
 * closes the panel and shows an error popup. On a successful purchase the controller closes both
 * panels, grants the drop increase and ad removal, persists player data, refreshes the progress
 * indicator and starts receipt verification. Each step is reported to the drop boost funnel
 * tracker.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using BrataRen.Framework.UI;
using BrataRen.CityMerge.UI.Views;
using BrataRen.CityMerge.Trackers;

using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Store;
using BrataRen.Framework.Services.Database;

using BrataRen.CityMerge.Data;
using BrataRen.DungeonRaiders.Shopping;
using BrataRen.Framework.Logger;

namespace BrataRen.CityMerge.UI
{
	public class DropIncreaseShopController : IUIController
	{
		/// <summary>
		/// Store product id used for the price lookup, the purchase and matching restored items.
		/// </summary>
		public const string itemId = "permanent_crate_2x";

		UINavigationController navigationController;
		DropIncreaseShopView panelView;

		GameDataContext gameDataContext;

		StoreProvider storeProvider;
		DataProvider dataProvider;

		PurchaseVerifier verifier;

		public DropIncreaseShopController (UINavigationController navigationController, GameDataContext gameDataContext)
		{
			this.gameDataContext = gameDataContext;
			this.navigationController = navigationController;

			panelView = navigationController.GetRegisteredView<DropIncreaseShopView> ("drop_increase_shop_panel");
			navigationController.RegisterController (this, "drop_increase_shop_panel");

			storeProvider = ServiceLocator.Instance.GetService<StoreProvider>();
			dataProvider = ServiceLocator.Instance.GetService<DataProvider> ();

			verifier = new PurchaseVerifier ();

			panelView.BindOnCloseButton(OnPanelClose);
			panelView.BindOnPurchaseButton(OnPurchase);
		}

		void OnPanelClose()
		{
			DropBoostFunnelTracker.Track ("cancel");

			navigationController.CloseView(panelView.viewId);
		}

		void OnPurchase()
		{
			DropBoostFunnelTracker.Track ("itemClicked");

			navigationController.PushView ("loading_panel", false);

			// ConfirmCallback accepts every item; the upgrade itself is applied in
			// SuccessCallabck.
			storeProvider.PurchaseStoreItemWithID(itemId, ConfirmCallback, FailureCallback, SuccessCallabck);
		}

		#region IUIController implementation

		public void OnViewAppear ()
		{
			GGLogger.GetLogWriter(Consts.GlobalLogName).Critical("@@@ DROP INCREASE FETCH!");

			DropBoostFunnelTracker.Track ("storeOpen");
			// Show the loading panel while we fetch
			navigationController.PushView ("loading_panel", false);

			storeProvider.FetchStoreItem(OnItemFetched, ProcessRestoredItem);
		}

		public void OnViewDisappear ()
		{
		}

		#endregion

		/// <summary>
		/// Closes the loading panel first in both outcomes. On failure it also closes the shop
		/// panel and returns before the price lookup.
		/// </summary>
		void OnItemFetched(bool success)
		{
			navigationController.CloseView ("loading_panel");

			if (!success) {
				Debug.Log ("@@@ Restored items fail!");


				navigationController.CloseView(panelView.viewId);

				DropBoostFunnelTracker.Track ("fail");

				gameDataContext.SetInfoPopup("ERROR", "COULD NOT FETCH" + "\n" + "DATA FROM STORE", "off");
				navigationController.PushView("info_panel", false);

				return;
			}

			// Reached only after a successful fetch.
			StoreItemData storeItem = storeProvider.GetStoreItemWithID(itemId);
			this.gameDataContext.SetDropIncreaseCost(storeItem.priceText);
		}

		// This is called after the fetch if we find any purchased drop increases
		void ProcessRestoredItem (string restoredId)
		{
			// Ids other than permanent_crate_2x are ignored. A match sets the same flags as a
			// purchase but shows no popup.
			Debug.Log ("Resting items with id: "+restoredId);

			if (restoredId == itemId) {
				Debug.Log ("Processing restored item with id: permanent_crate_2x");

				dataProvider.SetPurchasedDropIncrease(true);
				dataProvider.EnableRemoveAds();
			}
		}

		bool ConfirmCallback (StoreItemData storeItem)
		{
			return true;
		}

		/// <summary>
		/// Every store error gets the same generic popup, after both the loading panel and the shop
		/// panel are closed.
		/// </summary>
		void FailureCallback(StoreError error)
		{
			DropBoostFunnelTracker.Track ("fail");

			navigationController.CloseView("loading_panel");
			navigationController.CloseView(panelView.viewId);

			gameDataContext.SetInfoPopup("ERROR", "SOMETHING WENT" + "\n" + "WRONG", "off");
			navigationController.PushView("info_panel", false);
		}

		void SuccessCallabck(StoreItemData storeItem, string receipt)
		{
			navigationController.CloseView("loading_panel");
			navigationController.CloseView(panelView.viewId);

			gameDataContext.SetInfoPopup("SUCCESS", "PURCHASED PERMANENT" + "\n" + "DROP INCREASE", "off");
			navigationController.PushView("info_panel", false);

			dataProvider.SetPurchasedDropIncrease(true);
			dataProvider.EnableRemoveAds();
            dataProvider.PersistSingleData<PlayerData>(Consts.DEFAULT_PLAYER_DATA_PATH);

			// The cast requires the navigation controller passed to the constructor to be a
			// MergeCityNavigationController.
			MergeCityNavigationController mergeCityNavController = (MergeCityNavigationController)this.navigationController;
			mergeCityNavController.CheckProgressButtonIndicatorState ();

			DropBoostFunnelTracker.Track ("success");
			VerifyPurchase (storeItem, receipt);
		}

		/// <summary>
		/// A failed verification marks the player as a revenue cheater; a passing one is only
		/// logged.
		/// </summary>
		void VerifyPurchase (StoreItemData storeItem, string receiptId)
		{
			GGLogger.GetLogWriter (Consts.GlobalLogName).Info ("VerifyPurchase");
			verifier.VerifyPurchase (storeItem, receiptId,
				delegate (bool obj) {
				if (obj) 
					GGLogger.GetLogWriter (Consts.GlobalLogName).Info ("Purchase verified");
					else
						TrackerPayload.MarkAsRevenueCheater ();
				});
		}

	}
}
