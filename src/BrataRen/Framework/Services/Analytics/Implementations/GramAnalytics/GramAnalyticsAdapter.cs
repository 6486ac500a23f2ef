/*
 * Connects the analytics service to the static GA client. Start builds the GAConfig from app
 * settings, the user service and the analytics context, validates it and initializes GA. Tracking
 * calls then pass straight through to GA. The adapter also listens to the service's implementation
 * events and forwards an Adjust attribution id to GA once, recording a flag in the data store.
 */
using System;
using System.Collections.Generic;

using BrataRen.Framework.Services.UserService;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.Services.Analytics;

namespace BrataRen.Framework.Services.Analytics.Implementations.GramAnalytics{
	public class GramAnalyticsAdapter : AnalyticsImplementationAbstract {

		public const string IMPLEMENTATION_ID = "GramAnalytics";

		private const string ATTRIBUTION_SENT_DB_KEY = "AttributionSent";

		readonly GAConfig config = new GAConfig(true);

		public GramAnalyticsAdapter () {
		}

		public override void Start () {
			base.Start ();

			// The && skips validation when a config read fails. GA.Init validates again and only
			// warns if GA was already initialized.
			isReady = SetConfigFromContext () && GA.IsValidConfig (config);

			if (!isReady)
				return;

			GA.Init (config);
		}

		public override void Destroy () {
			SetService (null);
			base.Destroy ();
		}

		/// <summary>
		/// Passing null unsubscribes from the current service before clearing it; Destroy relies on
		/// this to detach the handler.
		/// </summary>
		public override void SetService (AnalyticsService service) {
			if (service != null) {
				service.implementationEventDelegate += OnImplementationEventReceived;
			} else if (this.service != null) {
				this.service.implementationEventDelegate -= OnImplementationEventReceived;
			}

			base.SetService (service);
		}

		public override void TrackRevenue (int amount, Dictionary<string, string> parameters = null) {
			GA.TrackRevenue (amount, parameters);
		}

		public override void TrackEvent (string eventName, Dictionary<string, string> eventData = null) {
			GA.TrackEvent (eventName, eventData);
		}

		public override object CreateServerRevenueEvent (int i_amount, Dictionary<string, string> i_parameters = null) {
			return GA.CreateServerRevenueEvent (i_amount, i_parameters);
		}

		/// <summary>
		/// Replaces an existing key instead of throwing as GAConfig.AddToPayload does. A
		/// PayloadExtras entry in the context replaces the whole dictionary during Start, which
		/// drops keys added earlier.
		/// </summary>
		public override void AddConfigFromContext (string key, Func<string> data) {
			if (config.PayloadAdditions.ContainsKey(key)) {
				config.PayloadAdditions [key] = data;
			} else {
				config.PayloadAdditions.Add (key, data);
			}
		}

		public void OnImplementationEventReceived (AnalyticsImplementationEvent e) {
			if (e.type == AdjustAttributionEvent.TYPE) {
				IDataStore db = service.GetDB ();
				// The flag is set as soon as TrackAttribution returns, so later Adjust callbacks
				// carrying the same or another ad id are skipped for as long as the store keeps
				// it.
				if (!db.GetBool (ATTRIBUTION_SENT_DB_KEY, false)) {
					GA.TrackAttribution (((AdjustAttributionEvent)e).adId);
					db.SetBool (ATTRIBUTION_SENT_DB_KEY, true, false);
				} else {
					GetLogger ().Debug ("Adjust attribution sent previously. Skipping resending.");
				}
			}
		}

		public override string GetImplementationId () {
			return IMPLEMENTATION_ID;
		}

		public bool SetConfigFromContext () {
			// Sources are layered: AppSettings.version first, then the user service's IDFA and
			// user id, and finally any matching context keys override them. Only ApplicationId
			// must come from the context.
			config.ApplicationVersion = AppSettings.version;

			if (ServiceLocator.Instance.HasService<IUserService> ()) {
				IUserService userService = ServiceLocator.Instance.GetService<IUserService> ();
				config.SetIDFA (userService.GetIDFA ());
				config.SetUserId (userService.GetUserID ());
			}

			var context = Context.Context.GetInstance ();

			if (!context.HasContext (AnalyticsServiceConstants.CONTEXT_NAME)) {
				GetLogger().Critical("The context '" + AnalyticsServiceConstants.CONTEXT_NAME + "' is not defined. Analytics Service will not be initialized.");
				return false;
			}

			if (!SetConfigFromContext (ref config.ApplicationId, AnalyticsServiceConstants.APPLICATION_ID, ConfigOptions.Required)) {
				return false;
			}

			if(!SetConfigFromContext(ref config.ApplicationVersion, AnalyticsServiceConstants.APPLICATION_VERSION)) {
				return false;
			}

			if (!SetConfigFromContext (ref config.IDFA, AnalyticsServiceConstants.IDFA)) {
				return false;
			}

			if (!SetConfigFromContext (ref config.UserUniqueId, AnalyticsServiceConstants.USER_UNIQUE_ID)) {
				return false;
			}

			if(!SetConfigFromContext(ref config.PayloadAdditions, AnalyticsServiceConstants.PAYLOAD_EXTRAS)) {
				return false;
			} 

			// BufferType falls back to SYNC. A stored value must be a BufferType, or the unboxing
			// cast throws.
			if(Context.Context.GetInstance().ContainsData(AnalyticsServiceConstants.CONTEXT_NAME, AnalyticsServiceConstants.BUFFER_TYPE)) {
				config.bufferType = (BufferType)Context.Context.GetInstance ().GetData (AnalyticsServiceConstants.CONTEXT_NAME, AnalyticsServiceConstants.BUFFER_TYPE);
			} else {
				config.bufferType = BufferType.SYNC;
			}

				// Only Mode follows the service environment. GAConfig picks its endpoint from Env,
				// which this method leaves alone.
				config.SetMode ( service.environment == BrataRen.Framework.Services.Analytics.Environment.Production ? Mode.PROD : Mode.DEBUG);

			return true;
		}
	}
}
