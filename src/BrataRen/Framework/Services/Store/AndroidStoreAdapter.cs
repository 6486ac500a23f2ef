/*
 * The store on Google Play, through the Prime31 billing plugin. Awake starts billing. The catalogue is the game's
 * permanent products; the store's answers arrive on a later frame through GoogleIABManager's events. Fetches asked
 * for while a query is running share its answer; one purchase runs at a time.
 */
using System;
using System.Collections.Generic;
using Prime31;

namespace BrataRen.Framework.Services.Store
{
	public class AndroidStoreAdapter : StoreProvider
	{
		// Redacted placeholder for the app's Google Play licence key.
		const string PUBLIC_KEY = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
		/// <summary>
		/// Every inventory query asks the store for exactly these product ids.
		/// </summary>
		static readonly string[] SKUS = { "permanent_crate_2x", "permanent_mystery_chance", "permanent_crate_tier2", "permanent_crate_tier3", "permanent_crate_tier4", "mergetown_removeads" };

		/// <summary>
		/// The catalogue by product id. OnInventory fills it, the purchase handler adds a product
		/// that is bought before the catalogue has it, and GetStoreItemWithID reads it.
		/// </summary>
		readonly Dictionary<string, StoreItemData> items = new Dictionary<string, StoreItemData>();
		/// <summary>
		/// Callers waiting on the running inventory query, each as (onFetched, onRestoredItemId). A
		/// non-empty list means a query is in flight.
		/// </summary>
		readonly List<KeyValuePair<Action<bool>, Action<string>>> fetches = new List<KeyValuePair<Action<bool>, Action<string>>>();
		/// <summary>
		/// The handler for the running purchase, or null when none runs. It is set before
		/// purchaseProduct is called and clears itself before calling back.
		/// </summary>
		Action<GooglePurchase, StoreError> pendingPurchase;

		/// <summary>
		/// The handlers are subscribed before billing starts, and Destroy removes the same four.
		/// </summary>
		public override void Awake()
		{
			GoogleIABManager.queryInventorySucceededEvent += OnInventory;
			GoogleIABManager.queryInventoryFailedEvent += OnInventoryFailed;
			GoogleIABManager.purchaseSucceededEvent += OnPurchased;
			GoogleIABManager.purchaseFailedEvent += OnPurchaseFailed;
			GoogleIAB.init(PUBLIC_KEY);
		}

		public override void Destroy()
		{
			GoogleIABManager.queryInventorySucceededEvent -= OnInventory;
			GoogleIABManager.queryInventoryFailedEvent -= OnInventoryFailed;
			GoogleIABManager.purchaseSucceededEvent -= OnPurchased;
			GoogleIABManager.purchaseFailedEvent -= OnPurchaseFailed;
		}

		/// <summary>
		/// Only the first waiting caller starts a query. For example, two calls before the answer
		/// give counts 1 then 2, so queryInventory runs once and one answer serves both.
		/// </summary>
		public override void FetchStoreItem(Action<bool> onFetched, Action<string> onRestoredItemId)
		{
			fetches.Add(new KeyValuePair<Action<bool>, Action<string>>(onFetched, onRestoredItemId));
			if (fetches.Count == 1)
				GoogleIAB.queryInventory(SKUS);
		}

		public override StoreItemData GetStoreItemWithID(string id)
		{
			StoreItemData item;
			return items.TryGetValue(id, out item) ? item : null;
		}

		public override void PurchaseStoreItemWithID(string id, Func<StoreItemData, bool> onConfirm, Action<StoreError> onFailure, Action<StoreItemData, string> onComplete)
		{
			// A purchase asked for while another waits on the store fails at once with code -1,
			// and the store is not called.
			if (pendingPurchase != null)
			{
				onFailure(new StoreError(-1, "Another purchase is in progress"));
				return;
			}
			pendingPurchase = (purchase, error) =>
			{
				// Clearing pendingPurchase first means a purchase started from inside onFailure,
				// onConfirm or onComplete is not refused.
				pendingPurchase = null;
				if (error != null)
				{
					onFailure(error);
					return;
				}
				// A bought product missing from the catalogue, for example one bought before any
				// fetch finished, gets a minimal entry holding only its id. The entry is stored so
				// later lookups find it.
				StoreItemData item = GetStoreItemWithID(purchase.productId) ?? (items[purchase.productId] = new StoreItemData { id = purchase.productId, storeData = new StoreItemData.StoreData { productId = purchase.productId } });
				item.purchaseData = ToPurchaseData(purchase);
				// onConfirm decides the outcome. True passes the item and the orderId to
				// onComplete; false turns the purchase into a failure with code -1.
				if (onConfirm(item))
					onComplete(item, purchase.orderId);
				else
					onFailure(new StoreError(-1, "Purchase was not confirmed"));
			};
			GoogleIAB.purchaseProduct(id);
		}

		void OnInventory(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
		{
			foreach (var sku in skus)
			{
				// priceAmountMicros counts millionths of the currency unit, so dividing by 10000
				// gives cents: 1990000 becomes 199.
				items[sku.productId] = new StoreItemData { id = sku.productId, priceText = sku.price, tierPrice = (int)(sku.priceAmountMicros / 10000),
					storeData = new StoreItemData.StoreData { productId = sku.productId, price = sku.price, priceCurrencyCode = sku.priceCurrencyCode } };
			}
			foreach (var purchase in purchases)
			{
				GetStoreItemWithID(purchase.productId).purchaseData = ToPurchaseData(purchase);
			}
			// The waiters are copied and the list cleared before any callback runs, so a fetch
			// started from a callback begins a fresh query.
			var answered = fetches.ToArray();
			fetches.Clear();
			foreach (var fetch in answered)
			{
				// Each caller gets every owned product id before onFetched(true), which is the
				// order RestorePurchases needs to collect the items before it completes.
				foreach (var purchase in purchases)
					fetch.Value(purchase.productId);
				fetch.Key(true);
			}
		}

		static StoreItemData.PurchaseData ToPurchaseData(GooglePurchase purchase)
		{
			return new StoreItemData.PurchaseData { purchaseToken = purchase.purchaseToken, signature = purchase.signature };
		}

		void OnInventoryFailed(string error)
		{
			// On failure, callers get only onFetched(false) and no owned ids.
			var answered = fetches.ToArray();
			fetches.Clear();
			foreach (var fetch in answered)
				fetch.Key(false);
		}

		void OnPurchased(GooglePurchase purchase)
		{
			// Store events that arrive while no purchase is running are ignored.
			if (pendingPurchase != null)
				pendingPurchase(purchase, null);
		}

		void OnPurchaseFailed(string error, int response)
		{
			if (pendingPurchase != null)
				pendingPurchase(null, new StoreError(response, error));
		}
	}
}
