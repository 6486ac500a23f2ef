/*
 * Connects the analytics service to the Adjust SDK. Start reads the Adjust tokens from the shared
 * analytics context. It then starts the SDK in production or sandbox mode to match the service's
 * environment and registers four callbacks. Revenue calls become Adjust revenue events on one
 * token, and named events go out only when the name maps to a token. Both success callbacks
 * publish the Adjust ad id back through the owning service, where other adapters can react to it.
 * Start needs SetService and the service's Awake to have run first, because it reads
 * service.environment.
 */
using System;

using BrataRen.Framework.Context;
using BrataRen.Framework.Services.Analytics;

using System.Collections.Generic;

using com.adjust.sdk;

namespace BrataRen.Framework.Services.Analytics{
	public class AdjustAdapter : AnalyticsImplementationAbstract {

		public const string IMPLEMENTATION_ID = "Adjust";
		public string appToken;
		public string revenueEventToken;
		public string attributionEventToken;
		public Dictionary<string, string> customEventTokenMap;

		public AdjustAdapter () {
		}

		public override void Start () {
			base.Start ();

			// The adapter is ready only when every config read succeeds. Only the app token is
			// required; a missing optional token leaves its field unchanged and still counts as
			// success.
			isReady = SetConfigFromContext ();

			if (!isReady) {
				return;
			}

			// Any environment other than Production maps to the Adjust sandbox, and the log level
			// on the next line uses the same test.
			AdjustConfig config = new AdjustConfig(appToken, service.environment == BrataRen.Framework.Services.Analytics.Environment.Production ? AdjustEnvironment.Production : AdjustEnvironment.Sandbox);
			config.setLogLevel(service.environment == BrataRen.Framework.Services.Analytics.Environment.Production ? AdjustLogLevel.Info : AdjustLogLevel.Verbose);
			config.setSessionSuccessDelegate (OnAdjustSessionSuccessDelegate, IMPLEMENTATION_ID);
			config.setSessionFailureDelegate (OnAdjustSessionFailureDelegate, IMPLEMENTATION_ID);
			config.setEventSuccessDelegate (OnAdjustEventSuccessDelegate, IMPLEMENTATION_ID);
			config.setEventFailureDelegate (OnAdjustEventFailureDelegate, IMPLEMENTATION_ID);
			

			Adjust.start(config);
		}

		public const string PARAMETER__ISO_CURRENCY_CODE = "isoCurrencyCode";

		/// <param name="amount">Amount in cents</param>
		/// <param name="parameters"> isoCurrencyCode => "TRY","USD" etc.</param>
		public override void TrackRevenue (int amount, Dictionary<string, string> parameters = null) {
			// The amount is in cents, so 499 becomes 4.99 in the currency taken from parameters,
			// or USD when none is given.
			AdjustEvent adjustEvent = new AdjustEvent(revenueEventToken);
			adjustEvent.setRevenue(amount / 100f, GetIsoCurrencyCode(parameters));
			Adjust.trackEvent (adjustEvent);
		}

		/// <summary>
		/// Builds the same revenue event as TrackRevenue but returns it without calling
		/// Adjust.trackEvent. It is typed as object to fit the abstract signature.
		/// </summary>
		public override object CreateServerRevenueEvent (int i_amount, Dictionary<string, string> i_parameters = null) {
			AdjustEvent adjustEvent = new AdjustEvent(revenueEventToken);
			adjustEvent.setRevenue(i_amount / 100f, GetIsoCurrencyCode(i_parameters));
			return adjustEvent;
		}

		public override void TrackEvent (string eventName, Dictionary<string, string> eventData = null) {
			// Names with no token in the map, or any name when no map was configured, are logged
			// at debug level and dropped. eventData is never attached to the Adjust event.
			if (customEventTokenMap == null || !customEventTokenMap.ContainsKey (eventName)) {
				GetLogger ().Debug (String.Format ("Event '{0}' is not defined for this adapter.", eventName));
				return;
			}

			AdjustEvent adjustEvent = new AdjustEvent(customEventTokenMap [eventName]);
			Adjust.trackEvent (adjustEvent);
		}

		public override void AddConfigFromContext (string key, Func<string> data) {
		}

		/// <summary>
		/// Session successes and event successes both publish an attribution event, so the same ad
		/// id can reach the service many times; receivers have to tolerate repeats.
		/// </summary>
		private void OnAdjustSessionSuccessDelegate (AdjustSessionSuccess sessionSuccess) {
			GetLogger().Debug("We got adjust adid via session. Publishing event through proxy.");
			service.PublishEvent(new AdjustAttributionEvent(sessionSuccess.Adid));
		}

		private void OnAdjustSessionFailureDelegate(AdjustSessionFailure sessionFailure){
			GetLogger().Debug("Ad ID cannot be retrieved because session failed.");
		}

		private void OnAdjustEventSuccessDelegate (AdjustEventSuccess eventSuccess) {
			GetLogger().Debug("We got adjust adid via event. Publishing event through proxy.");
			service.PublishEvent(new AdjustAttributionEvent(eventSuccess.Adid));
		}

		private void OnAdjustEventFailureDelegate(AdjustEventFailure eventFailure){
			GetLogger().Debug("Ad ID cannot be retrieved because event failed.");
		}

		private string GetIsoCurrencyCode (Dictionary<string, string> parameters) {
			if (parameters != null) {
				if (parameters.ContainsKey(PARAMETER__ISO_CURRENCY_CODE)) {
					return parameters [PARAMETER__ISO_CURRENCY_CODE];
				}
			}
			return "USD";
		}

		public override string GetImplementationId () {
			return IMPLEMENTATION_ID;
		}

		/// <summary>
		/// Checks that the context exists, then reads the fields in order and stops at the first
		/// failure. These calls pass no Nullable flag, so a present value of the wrong type fails
		/// even for optional keys.
		/// </summary>
		private bool SetConfigFromContext () {
			var context = Context.Context.GetInstance ();


			if (!context.HasContext (AnalyticsServiceConstants.CONTEXT_NAME)) {
				GetLogger().Critical("The context '" + AnalyticsServiceConstants.CONTEXT_NAME + "' is not defined. Analytics Service will not be initialized.");
				return false;
			}

			if (!SetConfigFromContext<string> (ref appToken, AnalyticsServiceConstants.ADJUST_APP_TOKEN, ConfigOptions.Required)) {
				return false;
			}

			if (!SetConfigFromContext<string> (ref revenueEventToken, AnalyticsServiceConstants.ADJUST_REVENUE_EVENT_TOKEN)) {
				return false;
			}

			if (!SetConfigFromContext<string> (ref attributionEventToken, AnalyticsServiceConstants.ADJUST_ATTRIBUTION_EVENT_TOKEN)) {
				return false;
			}

			if (!SetConfigFromContext<Dictionary<string, string>> (ref customEventTokenMap, AnalyticsServiceConstants.ADJUST_CUSTOM_EVENT_TOKEN_MAP)) {
				return false;
			}

			return true;
		}
	}
}
