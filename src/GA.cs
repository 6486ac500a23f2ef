/*
 * Static entry point for the GramAnalytics client, holding one GAnalytics instance for the whole
 * process. Init creates it once from a valid config. The tracking methods forward to that instance
 * and log an error instead of throwing when Init has not run. TrackAttribution fills in a missing
 * IDFA or user id from the config the instance was built with.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using BrataRen.Framework.Services.Analytics;

public static class GA
{
		static BrataRen.Framework.Services.Analytics.GAnalytics		_analytics							= null;

		/// <summary>
		/// Reads through the instance, so access before Init throws a NullReferenceException.
		/// </summary>
		public static GAConfig											config
		{
				get
				{
						return _analytics.config;
				}
		}

		public static void												Init (GAConfig config)
		{ 
				// Later calls only warn, even with a different config, so the first config stays
				// in effect.
				if (IsValidConfig (config)) {
						if (_analytics == null) {
								_analytics = new BrataRen.Framework.Services.Analytics.GAnalytics (config);
						} else {
								Debug.LogWarning ("[GA] Already initialized, no action taken.");
						}
			
				} else {
						Debug.LogError ("[GA] Invalid configuration provided.");
				}
		}

		public static void												TrackEvent (string eventType, Dictionary<string, string> parameters = null)
		{
				if (_analytics != null) {
						_analytics.TrackEvent (eventType, parameters);
				} else {
						Debug.LogError ("[GA] SDK has not been initialized. Initialize it first with GramAnalytics.Init().");
				}
		}

		public static void												TrackRevenue (int amount, Dictionary<string, string> parameters = null)
		{
				if (_analytics != null) {
						_analytics.TrackRevenue (amount, parameters);
				} else {
						Debug.LogError ("[GA] SDK has not been initialized. Initialize it first with GramAnalytics.Init().");
				}
		}

		public static BrataRen.Framework.Services.Analytics.Event		CreateServerRevenueEvent (int i_amount, Dictionary<string, string> i_parameters = null)
		{
				if (_analytics != null) {
						return _analytics.CreateServerRevenueEvent (i_amount, i_parameters);
				}
				Debug.LogError ("[GA] SDK has not been initialized. Initialize it first with GramAnalytics.Init().");
				return null;
		}
	
		public static void												TrackAttribution (string attributionId, string idfa = null, string userId = null)
		{
				if (_analytics != null) {
						// If the IDFA is empty both here and in the config, the code only warns
						// and still sends the attribution with the empty value.
						if (string.IsNullOrEmpty (idfa)) {
								idfa = config.IDFA;
								if (string.IsNullOrEmpty (idfa)) {
										Debug.LogWarning ("[GA] You need to provide IDFA either via parameter or in Config for Attribution.");
								}
						}
						// An empty user id falls back to the config value without any warning.
						if(string.IsNullOrEmpty(userId)) {
							userId = config.UserUniqueId;	
						}
						_analytics.TrackAttribution (attributionId, idfa, userId);
				} else {
						Debug.LogError ("[GA] SDK has not been initialized. Initialize it first with GramAnalytics.Init().");
				}
		}

		public static bool												IsValidConfig (GAConfig config)
		{
				// Checks run in this order and stop at the first missing field, so each call logs
				// at most one error.
				if (string.IsNullOrEmpty (config.ApplicationId)) {
						Debug.LogError ("[GA, Config] Config does not provide an application identifier.");
						return false;
				}

				if (string.IsNullOrEmpty (config.UserUniqueId)) {
						Debug.LogError ("[GA, Config] Config does not provide a unique user identifier.");
						return false;
				}

				if (string.IsNullOrEmpty (config.ApplicationVersion)) {
						Debug.LogError ("[GA, Config] Config does not provide an Application Version, events will not be logged without a version.");
						return false;
				}
				return true;
		}
}
