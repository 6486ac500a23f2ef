/*
 * Runs the real-money currency shop. It wires the shop view's item and close buttons, fetches
 * store items behind a loading panel when the view appears, and drives each purchase through three
 * store provider callbacks. A granted purchase applies a permanent upgrade by writing player data,
 * persisting it and refreshing the progress indicator, then closes the shop; the completion
 * callback sends the transaction for receipt verification. Restored purchases reported during a
 * fetch apply the same upgrades without popups. The _ignorePopup flag links RestorePurchases to
 * the fetch callback, and TutorialScriptLibrary must be assigned before any restored item arrives.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Store;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.Logger;

using BrataRen.Framework.UI;

using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.Trackers;
using BrataRen.CityMerge.UI.Views;
using BrataRen.CityMerge.Tutorial;

using BrataRen.DungeonRaiders.Shopping;

namespace BrataRen.CityMerge.UI
{
	/// <summary>
	/// Controller for currency shop panel. Makes sure the shop panel view is presented
	/// correctly, and it's also the store controller
	/// </summary>
	public class CurrencyShopPanelController : IUIController
	{
		/// <summary>
		/// Raised with the player's new crate tier after a tier 2, 3 or 4 crate is purchased or
		/// restored. It is null when nothing has subscribed, so every raise is guarded.
		/// </summary>
		public event OnBetterCratesPurchase OnBetterCratesPurchaseHandler;

		/// <summary>
		/// Must be set before a fetch reports restored items, because ProcessRestoredItem calls it
		/// unconditionally.
		/// </summary>
		public TutorialScriptLibrary TutorialScriptLibrary {get; set;}

		DataProvider dataProvider;
		GameDataContext gameDataContext;
		UINavigationController navigationController;

		StoreProvider storeProvider;

		CurrencyShopPanelView currShopView;

		PurchaseVerifier verifier;

		/// <summary>
		/// True only while a fetch started by RestorePurchases is pending. OnItemFetched and
		/// OnCloseButtonPressed reset it to false.
		/// </summary>
		bool _ignorePopup;

		/// <summary>
		/// Services come from the service locator and the navigation controller from the scene, so
		/// both must exist before construction. The view must already be registered as
		/// "currency_shop_view".
		/// </summary>
		public CurrencyShopPanelController (GameDataContext gameDataContext)
		{
			this.gameDataContext = gameDataContext;

			storeProvider = ServiceLocator.Instance.GetService<StoreProvider> ();
			dataProvider = ServiceLocator.Instance.GetService<DataProvider> ();
			navigationController = UnityEngine.Object.FindObjectOfType<UINavigationController> ();
			currShopView = navigationController.GetRegisteredView<CurrencyShopPanelView> ("currency_shop_view");

			navigationController.RegisterController (this, "currency_shop_view");

			verifier = new PurchaseVerifier ();

			BindButtonHandlers ();
		}

		void BindButtonHandlers ()
		{
			currShopView.BindOnItemClickedHandler (OnShopItemClicked);
			currShopView.BindCloseButtonHandler(OnCloseButtonPressed);
		}

		/// <summary>
		/// Reads the clicked item's id from the data context, at the item's ContextPath with ".id"
		/// appended, and records it in the store funnel. Only items priced in real money start a
		/// purchase; Gem and Unknown items stop after logging and tracking.
		/// </summary>
		void OnShopItemClicked (ShopItemController itemController)
		{
			string itemId = gameDataContext.GetValue<string> (itemController.ContextPath + ".id");

			GGLogger.GetLogWriter (Consts.GlobalLogName).Info (string.Format ("Attempting to purchase the item with id: {0}", itemId));

			StoreFunnelTracker.item = itemId;
			StoreFunnelTracker.Track ("itemClicked");

			PriceCurrency currencyType = dataProvider.GetItemCurrencyType (itemId);

			switch (currencyType) {

			case PriceCurrency.Unknown:
				break;

			case PriceCurrency.Gem:
				break;

			case PriceCurrency.RealMoney:
				DoShopPurchaseProcess (itemId);
				break;
			}
		}

		/// <summary>
		/// Does the shop purchase process. Shows the loading panel then proceeds with the purchase
		/// </summary>
		/// <param name="itemId">Item identifier.</param>
		void DoShopPurchaseProcess (string itemId)
		{
			// Push the loading panel
			navigationController.PushView ("loading_panel", false);

			// And make the purchase
			storeProvider.PurchaseStoreItemWithID (itemId,
				OnItemCompletePurchase, OnItemPurchaseFailure, OnPurchaseComplete);
		}

		/// <summary>
		/// Store completion callback. It closes the loading panel pushed by DoShopPurchaseProcess
		/// and passes the transaction id on for receipt verification.
		/// </summary>
		void OnPurchaseComplete (StoreItemData product, string transactionId)
		{
			StoreFunnelTracker.Track ("success");

			navigationController.CloseView ("loading_panel");

			VerifyPurchase (product, transactionId);

		}

		/// <summary>
		/// Store failure callback. The error value is not inspected, so every failure shows the
		/// same info popup.
		/// </summary>
		void OnItemPurchaseFailure(StoreError storeError)
		{
			StoreFunnelTracker.Track ("fail");

			// Close the loading panel
			navigationController.CloseView ("loading_panel");

			// Create a info popup to show the purchase failure
			gameDataContext.SetInfoPopup ("Purchase Failed!", "Sorry, purchase failed.", "off");
			navigationController.PushView ("info_panel", false);
		}

		/// <summary>
		/// Grants the purchased product and returns true in every case. Each known id sets its
		/// upgrade, re-evaluates the progress button indicator and enables ad removal. An id that
		/// matches no case grants nothing, but the shop is still closed and the list still
		/// refreshed.
		/// </summary>
		bool OnItemCompletePurchase (StoreItemData product)
		{
			bool purchaseSuccess = true;
			// The cast throws InvalidCastException unless the scene's navigation controller is a
			// MergeCityNavigationController.
			MergeCityNavigationController mergeCityNavController = (MergeCityNavigationController)this.navigationController;

			var dataStore = ServiceLocator.Instance.GetService<IDataStore> ();

			switch (product.id) {

				
			case "permanent_crate_2x":

				gameDataContext.SetInfoPopup ("SUCCESS", "PURCHASED PERMANENT\nFASTER CRATES", "off");
				navigationController.PushView ("info_panel", false);

				dataProvider.SetPurchasedDropIncrease(true);

				mergeCityNavController.CheckProgressButtonIndicatorState ();
                dataProvider.EnableRemoveAds();
                break;

			case "permanent_mystery_chance":

				gameDataContext.SetInfoPopup ("SUCCESS", "PURCHASED PERMANENT\nMORE MYSTERY", "off");
				navigationController.PushView ("info_panel", false);

				dataProvider.GetSingleData<PlayerData>(Consts.DEFAULT_PLAYER_DATA_PATH).PurchasedMoreMysteryBooster = true;
				dataProvider.PersistSingleData<PlayerData>(Consts.DEFAULT_PLAYER_DATA_PATH);

				mergeCityNavController.CheckProgressButtonIndicatorState ();
                dataProvider.EnableRemoveAds();
                break;

			case "permanent_crate_tier2":
				gameDataContext.SetInfoPopup ("SUCCESS", "PURCHASED PERMANENT\nBETTER CRATES", "off");
				navigationController.PushView ("info_panel", false);

				dataProvider.GetSingleData<PlayerData>(Consts.DEFAULT_PLAYER_DATA_PATH).BetterCrateType = BetterCrateType.TierTwo;
				dataProvider.PersistSingleData<PlayerData>(Consts.DEFAULT_PLAYER_DATA_PATH);

				mergeCityNavController.CheckProgressButtonIndicatorState ();
                dataProvider.EnableRemoveAds();
                // Tier purchases also set the more-mystery notification flag, which OnViewAppear
                // clears the next time the shop opens.
                dataStore.SetBool(Consts.UNLOCK_MORE_MYSTERY_NOTIFICATION, true);

				// The event receives the tier just written, for example TierTwo in this branch,
				// read back from the player data.
				if (OnBetterCratesPurchaseHandler != null)
				{
					OnBetterCratesPurchaseHandler(dataProvider.GetSingleData<PlayerData>(Consts.DEFAULT_PLAYER_DATA_PATH).BetterCrateType);
				}
                break;

			case "permanent_crate_tier3":
				gameDataContext.SetInfoPopup ("SUCCESS", "PURCHASED PERMANENT\nBETTER CRATES", "off");
				navigationController.PushView ("info_panel", false);

				dataProvider.GetSingleData<PlayerData>(Consts.DEFAULT_PLAYER_DATA_PATH).BetterCrateType = BetterCrateType.TierThree;
				dataProvider.PersistSingleData<PlayerData>(Consts.DEFAULT_PLAYER_DATA_PATH);

				mergeCityNavController.CheckProgressButtonIndicatorState ();
                dataProvider.EnableRemoveAds();
                dataStore.SetBool(Consts.UNLOCK_MORE_MYSTERY_NOTIFICATION, true);

				if (OnBetterCratesPurchaseHandler != null)
				{
					OnBetterCratesPurchaseHandler(dataProvider.GetSingleData<PlayerData>(Consts.DEFAULT_PLAYER_DATA_PATH).BetterCrateType);
				}
                break;

			case "permanent_crate_tier4":
				gameDataContext.SetInfoPopup ("SUCCESS", "PURCHASED PERMANENT\nBETTER CRATES", "off");
				navigationController.PushView ("info_panel", false);

				dataProvider.GetSingleData<PlayerData>(Consts.DEFAULT_PLAYER_DATA_PATH).BetterCrateType = BetterCrateType.TierFour;
				dataProvider.PersistSingleData<PlayerData>(Consts.DEFAULT_PLAYER_DATA_PATH);

				mergeCityNavController.CheckProgressButtonIndicatorState ();
                dataProvider.EnableRemoveAds();
                dataStore.SetBool(Consts.UNLOCK_MORE_MYSTERY_NOTIFICATION, true);

				if (OnBetterCratesPurchaseHandler != null)
				{
					OnBetterCratesPurchaseHandler(dataProvider.GetSingleData<PlayerData>(Consts.DEFAULT_PLAYER_DATA_PATH).BetterCrateType);
				}
                break;

			}

			// And close the currency store panel
			navigationController.CloseView (currShopView.viewId);
			gameDataContext.UpdateCurrencyStoreList ();

			// Persisting again after the switch also covers branches such as permanent_crate_2x
			// that do not call PersistSingleData themselves.
			dataProvider.PersistSingleData<PlayerData>(Consts.DEFAULT_PLAYER_DATA_PATH);

			return purchaseSuccess;
		}

		/// <summary>
		/// Applies a purchase reported as already owned during a fetch. Each branch mirrors
		/// OnItemCompletePurchase but shows no popup and leaves the shop open. The tutorial step
		/// completes after every restored id, whether or not it matched a case.
		/// </summary>
		void ProcessRestoredItem (string restoredId)
		{
			MergeCityNavigationController mergeCityNavController = (MergeCityNavigationController)this.navigationController;

			var dataStore = ServiceLocator.Instance.GetService<IDataStore> ();
			Debug.Log ("Resting items with id: "+restoredId);

			switch (restoredId) {

			case "permanent_crate_2x":
				dataProvider.SetPurchasedDropIncrease(true);

				mergeCityNavController.CheckProgressButtonIndicatorState ();

                dataProvider.EnableRemoveAds();
                break;

			case "permanent_mystery_chance":

				dataProvider.GetSingleData<PlayerData>(Consts.DEFAULT_PLAYER_DATA_PATH).PurchasedMoreMysteryBooster = true;
				dataProvider.PersistSingleData<PlayerData>(Consts.DEFAULT_PLAYER_DATA_PATH);

				mergeCityNavController.CheckProgressButtonIndicatorState ();

                dataProvider.EnableRemoveAds();
                break;

			case "permanent_crate_tier2":
				
				dataProvider.GetSingleData<PlayerData>(Consts.DEFAULT_PLAYER_DATA_PATH).BetterCrateType = BetterCrateType.TierTwo;
				dataProvider.PersistSingleData<PlayerData>(Consts.DEFAULT_PLAYER_DATA_PATH);

				mergeCityNavController.CheckProgressButtonIndicatorState ();

                dataProvider.EnableRemoveAds();
                dataStore.SetBool(Consts.UNLOCK_MORE_MYSTERY_NOTIFICATION, true);

				if (OnBetterCratesPurchaseHandler != null)
				{
					OnBetterCratesPurchaseHandler(dataProvider.GetSingleData<PlayerData>(Consts.DEFAULT_PLAYER_DATA_PATH).BetterCrateType);
				}
                break;

			case "permanent_crate_tier3":
				
				dataProvider.GetSingleData<PlayerData>(Consts.DEFAULT_PLAYER_DATA_PATH).BetterCrateType = BetterCrateType.TierThree;
				dataProvider.PersistSingleData<PlayerData>(Consts.DEFAULT_PLAYER_DATA_PATH);

				mergeCityNavController.CheckProgressButtonIndicatorState ();

                dataProvider.EnableRemoveAds();
                dataStore.SetBool(Consts.UNLOCK_MORE_MYSTERY_NOTIFICATION, true);

				if (OnBetterCratesPurchaseHandler != null)
				{
					OnBetterCratesPurchaseHandler(dataProvider.GetSingleData<PlayerData>(Consts.DEFAULT_PLAYER_DATA_PATH).BetterCrateType);
				}
                break;

			case "permanent_crate_tier4":
				
				dataProvider.GetSingleData<PlayerData>(Consts.DEFAULT_PLAYER_DATA_PATH).BetterCrateType = BetterCrateType.TierFour;
				dataProvider.PersistSingleData<PlayerData>(Consts.DEFAULT_PLAYER_DATA_PATH);

				mergeCityNavController.CheckProgressButtonIndicatorState ();

                dataProvider.EnableRemoveAds();
                dataStore.SetBool(Consts.UNLOCK_MORE_MYSTERY_NOTIFICATION, true);

				if (OnBetterCratesPurchaseHandler != null)
				{
					OnBetterCratesPurchaseHandler(dataProvider.GetSingleData<PlayerData>(Consts.DEFAULT_PLAYER_DATA_PATH).BetterCrateType);
				}
                break;
			}

			TutorialScriptLibrary.OnTutorialComplete ("Shop_completed");
		}

		/// <summary>
		/// Closes the shop and refreshes the shop button state in the data context. Clearing
		/// _ignorePopup makes a later fetch behave as a normal foreground fetch.
		/// </summary>
		void OnCloseButtonPressed()
		{
			navigationController.CloseView(currShopView.viewId);
            gameDataContext.UpdateShopButton();

			_ignorePopup = false;
		}

		/// <summary>
		/// Fetch callback for both OnViewAppear and RestorePurchases. In a foreground fetch it
		/// closes the loading panel and, on failure, also closes the shop and shows an error popup.
		/// During a restore (_ignorePopup true) both UI steps are skipped. On success the currency
		/// store list is refreshed either way.
		/// </summary>
		void OnItemFetched (bool success)
		{
			if (!_ignorePopup)
			{
				navigationController.CloseView ("loading_panel");
			}

			if (!success)
			{
				if (!_ignorePopup)
				{
					// This call also resets _ignorePopup, which is already false in this branch.
					OnCloseButtonPressed ();

					gameDataContext.SetInfoPopup("ERROR", "COULD NOT FETCH" + "\n" + "DATA FROM STORE", "off");
					navigationController.PushView("info_panel", false);
				}

				Debug.Log ("------ Restore Purchase not Fetched " + _ignorePopup);
			}
			else 
			{
				gameDataContext.UpdateCurrencyStoreList ();
			}

			// Cleared on every result, so one RestorePurchases call affects only one fetch.
			_ignorePopup = false;
		}

		/// <summary>
		/// The verdict arrives in the callback. A failed check marks the player as a revenue
		/// cheater in the tracker payload; a passing one is only logged.
		/// </summary>
		void VerifyPurchase (StoreItemData storeItem, string transactionId)
		{
			GGLogger.GetLogWriter (Consts.GlobalLogName).Info ("VerifyPurchase");
			verifier.VerifyPurchase (storeItem, transactionId,
				delegate (bool obj) {
					if (obj) 
						GGLogger.GetLogWriter (Consts.GlobalLogName).Info ("Purchase verified");
					else
						TrackerPayload.MarkAsRevenueCheater ();
				});
		}

		#region IUIController implementation

		/// <summary>
		/// Will fetch the store items on view appear
		/// </summary>
		public void OnViewAppear ()
		{
			StoreFunnelTracker.Track ("storeOpen");

			// Push the loading_panel
			navigationController.PushView ("loading_panel", false);

			storeProvider.FetchStoreItem(OnItemFetched, ProcessRestoredItem);

			// Opening the shop clears both unlock notification flags, including the one that tier
			// purchases set.
			IDataStore dataStore = ServiceLocator.Instance.GetService<IDataStore> ();
			if (dataStore.GetBool (Consts.UNLOCK_MORE_MYSTERY_NOTIFICATION, false)) 
			{
				dataStore.SetBool (Consts.UNLOCK_MORE_MYSTERY_NOTIFICATION, false);
			}

			if (dataStore.GetBool (Consts.UNLOCK_FASTER_CRATES_NOTIFICATION, false)) 
			{
				dataStore.SetBool (Consts.UNLOCK_FASTER_CRATES_NOTIFICATION, false);
			}
		}

		public void OnViewDisappear ()
		{
		}

		#endregion

		/// <summary>
		/// Starts a fetch without pushing a loading panel. Setting _ignorePopup first keeps
		/// OnItemFetched from closing a panel that was never pushed or from showing an error popup.
		/// Restored items still flow through ProcessRestoredItem.
		/// </summary>
		public void RestorePurchases ()
		{
			_ignorePopup = true;

			storeProvider.FetchStoreItem (OnItemFetched, ProcessRestoredItem);
		}
	}	
}
