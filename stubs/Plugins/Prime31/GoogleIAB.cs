/*
 * Stand-in for the Prime31 Google Play in-app billing plugin (GoogleIAB, GoogleIABManager, GoogleSkuInfo,
 * GooglePurchase). The store answers unpaid: queryInventory returns the catalogue with prices and nothing owned,
 * and purchaseProduct fails. Only test code sets GoogleIAB.paid to true; purchases then succeed and are owned
 * until consumed. Results come back on a later frame through GoogleIABManager's events, as on a device.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public class GoogleSkuInfo
	{
		public string price;
		public string productId;
		public string priceCurrencyCode;
		public long priceAmountMicros;
	}

	public class GooglePurchase
	{
		public string orderId;
		public string productId;
		public string purchaseToken;
		public string signature;
	}

	public static class GoogleIAB
	{
		/// <summary>Set only by tests: a paid store lets purchases through.</summary>
		public static bool paid = false;

		// The catalogue as the Play console would list it: sku, price in micros (USD).
		static readonly Dictionary<string, long> catalogue = new Dictionary<string, long>
		{
			{ "permanent_crate_2x", 2990000 },
			{ "permanent_mystery_chance", 2990000 },
			{ "permanent_crate_tier2", 4990000 },
			{ "permanent_crate_tier3", 9990000 },
			{ "permanent_crate_tier4", 19990000 },
			{ "mergetown_removeads", 1990000 },
		};
		static readonly Dictionary<string, GooglePurchase> owned = new Dictionary<string, GooglePurchase>();
		static string publicKey;

		public static void init(string key)
		{
			publicKey = key;
		}

		public static void queryInventory(string[] skus)
		{
			var purchases = new List<GooglePurchase>();
			var infos = new List<GoogleSkuInfo>();
			foreach (var sku in skus)
			{
				long micros;
				if (!catalogue.TryGetValue(sku, out micros))
					continue;
				infos.Add(new GoogleSkuInfo { productId = sku, priceAmountMicros = micros, priceCurrencyCode = "USD", price = "$" + (micros / 1000000.0).ToString("0.00") });
				if (owned.ContainsKey(sku))
					purchases.Add(owned[sku]);
			}
			GoogleIABManager.Post(() => GoogleIABManager.queryInventorySucceededEvent?.Invoke(purchases, infos));
		}

		public static void purchaseProduct(string sku)
		{
			// Google's billing response codes: 3 unavailable, 4 item unavailable, 7 already owned.
			int response = publicKey == null || !paid ? 3 : !catalogue.ContainsKey(sku) ? 4 : owned.ContainsKey(sku) ? 7 : 0;
			if (response != 0)
			{
				string error = response == 3 ? "Billing unavailable: payment declined" : response == 4 ? "Item unavailable" : "Item already owned";
				GoogleIABManager.Post(() => GoogleIABManager.purchaseFailedEvent?.Invoke(error, response));
				return;
			}
			var purchase = new GooglePurchase { productId = sku, orderId = "GPA." + Guid.NewGuid().ToString("N").Substring(0, 16),
				purchaseToken = Guid.NewGuid().ToString("N"), signature = Convert.ToBase64String(Guid.NewGuid().ToByteArray()) };
			owned[sku] = purchase;
			GoogleIABManager.Post(() => GoogleIABManager.purchaseSucceededEvent?.Invoke(purchase));
		}

		public static void consumeProduct(string sku)
		{
			owned.Remove(sku);
		}
	}

	public class GoogleIABManager : MonoBehaviour
	{
		public static Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
		public static Action<string> queryInventoryFailedEvent;
		public static Action<GooglePurchase> purchaseSucceededEvent;
		public static Action<string, int> purchaseFailedEvent;

		static GoogleIABManager instance;
		readonly List<Action> pending = new List<Action>();

		internal static void Post(Action answer)
		{
			if (instance == null)
			{
				var go = new GameObject("GoogleIABManager");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<GoogleIABManager>();
			}
			instance.pending.Add(answer);
		}

		void Update()
		{
			var answers = pending.ToArray();
			pending.Clear();
			foreach (var answer in answers)
				answer();
		}
	}
}
