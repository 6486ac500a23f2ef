/*
 * The game's store service. FetchStoreItem loads the catalogue and the owned products, calling onRestoredItemId
 * for each owned product before onFetched. PurchaseStoreItemWithID runs the store's purchase flow: onConfirm
 * grants the item and answers whether the purchase stands, then onComplete gets the item and the transaction id;
 * any failure goes to onFailure. RestorePurchases hands back the owned items.
 */
using System;
using System.Collections.Generic;
using BrataRen.CityMerge.Data;

namespace BrataRen.Framework.Services.Store
{
	public abstract class StoreProvider : IProvider, IHasOPDependency<DataProvider>
	{
		protected DataProvider dataProvider;

		public virtual void Awake() { }
		public virtual void Start() { }
		public virtual void Destroy() { }

		public void RegisterProvider(DataProvider provider)
		{
			dataProvider = provider;
		}

		public abstract void FetchStoreItem(Action<bool> onFetched, Action<string> onRestoredItemId);

		public abstract StoreItemData GetStoreItemWithID(string id);

		public abstract void PurchaseStoreItemWithID(string id, Func<StoreItemData, bool> onConfirm, Action<StoreError> onFailure, Action<StoreItemData, string> onComplete);

		public void RestorePurchases(Action<bool, StoreItemData[]> onComplete)
		{
			var restored = new List<StoreItemData>();
			FetchStoreItem(success => onComplete(success, restored.ToArray()), id => restored.Add(GetStoreItemWithID(id)));
		}
	}
}
