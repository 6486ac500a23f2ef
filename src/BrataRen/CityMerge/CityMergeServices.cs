/*
 * Boots every game service once: it fills the analytics context, builds the store, user,
 * analytics, ad, data, pool, notification and stackable services, and registers them by type with
 * ServiceLocator.Boot. It then links the providers that depend on each other. Initialize must run
 * before any Get accessor, because each accessor resolves through ServiceLocator.Instance.
 * Afterward it compares the user ID read before and after boot and reports any change to
 * analytics.
 */
using System;
using System.Collections.Generic;
using BrataRen.Framework.Context;
using BrataRen.Framework.ConfigABTest;
using BrataRen.Framework.Notification;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Advertising;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.Services.Store;
using BrataRen.Framework.Services.UserService;
using BrataRen.Framework.Pooling;
using UnityEngine;
using BrataRen.CityMerge.Data;

namespace BrataRen.CityMerge
{
	public static class CityMergeServices
	{
		/// <summary>
		/// Set only after boot and linking have finished, so repeat calls return early, while a
		/// call that threw partway through runs again next time.
		/// </summary>
		static bool isInitialized = false;
		private static ConfigABTestProvider abProvider;
		
		public static void Initialize()
		{
			if( isInitialized )
				return;

			// Runs first because the application ID read on the next line comes from the context
			// this call fills.
			ContextInitializer.Initialize();

			string appId = (string) Context.GetInstance().GetData(AnalyticsServiceConstants.CONTEXT_NAME, AnalyticsServiceConstants.APPLICATION_ID);
			// This one store instance is the IDataStore service, the user provider's backend and
			// ConfigABTestUtil's database, so all three read the same saved data.
			IDataStore dataStore = new MultiBackendDatabase(new PlayerPrefsDB(encrypt: false));
			IUserService userService = new UserProvider();
			// Read before the provider is given its data store, so it can be compared with the ID
			// read after boot.
			string previousUser = userService.GetUserID();
			((UserProvider)userService).RegisterProvider(dataStore);

			var abTestConfig = new ConfigABTestConfig
			{
				requestType = RequestType.ABTEST_ONLY,
				configEP = string.Empty,
				abtestEP = "https://ab.abtest.example",
				appVersion = VersionManager.APP_VERSION,
				appId = appId,
				platformId = "android"
			};

			// The factory methods run in listed order as the dictionary is built; IAdvertising
			// resolves to the MoPub adapter and IAdProvider to a separate AdService.
			var serviceProviders = new Dictionary<Type, IProvider>
			{
				{ typeof(IDataStore), dataStore },
				{ typeof(IUserService), userService },
				{ typeof(AnalyticsService), GetAnalyticsService() },
				{ typeof(IAdvertising), InitAdProvider() },
				{ typeof(DataProvider), GetDataProvider() },
				{ typeof(StoreProvider), GetStore() },
				{ typeof(PoolProvider), GetPoolProvider() },
				{ typeof(INotification), new NotificationProvider() },
				{ typeof(StackableService), new StackableService() },
				{ typeof(IAdProvider), new AdService() },
			};

			// Linking has to follow Boot, because SetupDependecies fetches each service through
			// ServiceLocator.Instance.
			ServiceLocator.Boot(serviceProviders);
			SetupDependecies();

			isInitialized = true;
			
			ConfigABTestUtil.multiBackendDatabase = dataStore;
			abProvider = new ConfigABTestProvider(abTestConfig, userService, dataStore, OnABSuccess, OnABFail);
			
			// Example: an ID of A before boot and B after sends user_id_sync with source A and
			// target B; an empty ID or two matching IDs send nothing.
			string currentUser = userService.GetUserID();
			if( !string.IsNullOrEmpty(previousUser)
				&& !string.IsNullOrEmpty(currentUser)
				&& !previousUser.Equals(currentUser) )
			{
				AnalyticsService analytics = ServiceLocator.Instance.GetService<AnalyticsService>();
				analytics.TrackEvent("user_id_sync", new Dictionary<string, string>
				{
					{ "source", previousUser },
					{ "target", currentUser },
				});
			}
		}

		/// <summary>
		/// The data provider receives the data store before it is handed to the store provider; the
		/// stackable service also reads the data store, and the ad adapter is given analytics.
		/// </summary>
		static void SetupDependecies()
		{
			ServiceLocator.Instance.GetService<DataProvider>().RegisterProvider(GetDB());
			ServiceLocator.Instance.GetService<StoreProvider>().RegisterProvider(ServiceLocator.Instance.GetService<DataProvider>());
			GetStackableService().RegisterProvider(GetDB());

			GetAds().RegisterProvider(ServiceLocator.Instance.GetService<AnalyticsService>());
		}

		public static IDataStore GetDB() { return BrataRen.Framework.Services.ServiceLocator.Instance.GetService<IDataStore>(); }
		public static IAdvertising GetAds() { return BrataRen.Framework.Services.ServiceLocator.Instance.GetService<IAdvertising>(); }
		public static IAdProvider GetAdManager() { return BrataRen.Framework.Services.ServiceLocator.Instance.GetService<IAdProvider>(); }
		public static StackableService GetStackableService() { return BrataRen.Framework.Services.ServiceLocator.Instance.GetService<StackableService>(); }

		static IProvider GetDatabase()
		{
			return new MultiBackendDatabase(new PlayerPrefsDB (encrypt: false));
		}

		static DataProvider GetDataProvider()
		{
			return new DataProvider();
		}

		static PoolProvider GetPoolProvider()
		{
			return Resources.Load<PoolProvider>("PoolingSystem");
		}

		static AnalyticsService GetAnalyticsService()
		{
			return new AnalyticsService();
		}

		static IUserService GetUserService()
		{
			return new UserProvider();
		}

		static IAdvertising InitAdProvider()
		{
			return new MoPubAdapter( idMap: MoPubAdConfig.IDs, bannerType: "BANNER", autoRefresh: true, interstitialTypes: new[] { "INTERSTITIAL" }, testMode: MoPubAdConfig.TestMode );
		}

		/// <summary>
		/// Adds both keys only when neither is empty; the getters are passed as method groups, not
		/// as their current strings.
		/// </summary>
		public static void OnABSuccess()
		{
			if( !string.IsNullOrEmpty(ConfigABTestUtil.GetABTestKey())
				&& !string.IsNullOrEmpty(ConfigABTestUtil.GetABTestVariantKey()) )
			{
				ServiceLocator.Instance.GetService<AnalyticsService>().AddConfigFromContext(
					"test_key", ConfigABTestUtil.GetABTestKey);
				ServiceLocator.Instance.GetService<AnalyticsService>().AddConfigFromContext(
					"variant_key", ConfigABTestUtil.GetABTestVariantKey);
			}
		}

		public static void OnABFail(Exception i_ex)
		{
		}

		static bool IsFirstRun()
		{
			return ConfigABTestUtil.multiBackendDatabase == null
				&& ConfigABTestUtil.IsFirstRun;
		}

		
		static StoreProvider GetStore()
		{
			return new AndroidStoreAdapter();
		}
	}
}
