using System;
using System.Collections.Generic;

using BrataRen.Framework.Logger;

namespace BrataRen.Framework.Services.Analytics {
	/// <summary>
	/// Adapter that only logs each call in the mock colour and contacts no backend. It is not in
	/// AnalyticsService's default list, so it runs only when passed in explicitly.
	/// </summary>
	internal class MockAnalyticsProvider : AnalyticsImplementationAbstract {

		public const string IMPLEMENTATION_ID = "Mock";

		private const string INITIAL_EVENT_KEY = "analyticsInitEventSent";

		public MockAnalyticsProvider () {
		}

		public override void Awake () {
		}

		/// <summary>
		/// Readiness needs no context, so AnalyticsService.Start never stops at this adapter.
		/// </summary>
		public override void Start () {
			isReady = true;
			GetLogger ().Log (LogLevel.Custom, "Mock Analytics starting.", GGLogger.DEFAULT_MOCK_LOG_COLOR);
		}
			
		public override void Destroy () {
			GetLogger ().Log (LogLevel.Custom, "Mock Analytics destroying.", GGLogger.DEFAULT_MOCK_LOG_COLOR);
		}

		public override void TrackRevenue (int amount, Dictionary<string, string> parameters = null) {
			GetLogger ().Log (LogLevel.Custom, "Tracking Revenue: " + amount, GGLogger.DEFAULT_MOCK_LOG_COLOR);
		}

		public override void TrackEvent (string eventName, Dictionary<string, string> eventData = null) {
			GetLogger ().Log (LogLevel.Custom, "Tracking Event: " + eventName, GGLogger.DEFAULT_MOCK_LOG_COLOR);
		}

		/// <summary>
		/// Returns null, so AnalyticsService.CreateServerRevenueEvent with the id Mock also yields
		/// null.
		/// </summary>
		public override object CreateServerRevenueEvent (int i_amount, Dictionary<string, string> i_parameters = null) {
			GetLogger ().Log (LogLevel.Custom, "Creating Server Revenue Event: " + i_amount, GGLogger.DEFAULT_MOCK_LOG_COLOR);
			return null;
		}  

		public override void AddConfigFromContext (string key, Func<string> data) {
			GetLogger ().Log (LogLevel.Custom, "Adding config from context: " + key, GGLogger.DEFAULT_MOCK_LOG_COLOR);
		}

		public override string GetImplementationId () {
			return IMPLEMENTATION_ID;
		}
	}
}
