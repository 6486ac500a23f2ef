/*
 * One store product as the game sees it: its id (the store sku), the price text shown to the player and the price
 * in cents reported as revenue, plus what the store said about the product and, once bought, about the purchase.
 * It sits in BrataRen.Framework.Services, which its users see without importing the Store namespace.
 */
namespace BrataRen.Framework.Services
{
	public class StoreItemData
	{
		public class StoreData
		{
			public string productId;
			public string price;
			public string priceCurrencyCode;
		}

		public class PurchaseData
		{
			public string purchaseToken;
			public string signature;
		}

		public string id;
		public string priceText;
		public int tierPrice;
		public StoreData storeData;
		public PurchaseData purchaseData;
	}
}
