/*
 * Fans analytics calls out to a list of adapters; by default the GramAnalytics adapter comes
 * first, then the Adjust adapter. Awake reads the environment from the analytics context. Start
 * fetches the data store from the service locator and starts each adapter in list order. Tracking
 * calls and PublishEvent work only after Start completes fully. Adapters reach each other through
 * PublishEvent and implementationEventDelegate, and reach the store through GetDB.
 */
using System;
using System.Collections.Generic;

using BrataRen.Framework.Logger;
using BrataRen.Framework.Context;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.Services.Analytics.Implementations.GramAnalytics;

namespace BrataRen.Framework.Services.Analytics{

	public class AnalyticsService : IAnalytics, IProvider {

		List<AnalyticsImplementationAbstract> implementations;

		private IDataStore db;

		private bool isReady;

		private readonly LogWriter logWriter = GGLogger.GetLogWriter("AnalyticsService");

		public AnalyticsService (List<AnalyticsImplementationAbstract> implementations = null) {
			// Defaults apply only when null is passed. An empty list is kept as is, and Start then
			// marks the service ready with nothing to drive.
			if (implementations == null) {
				implementations = new List<AnalyticsImplementationAbstract> {
					new GramAnalyticsAdapter(),
					new AdjustAdapter()
				};
			}

			this.implementations = implementations;
			// Each adapter receives this service before any lifecycle call. Adapters need it to
			// read environment, and GramAnalytics uses it to subscribe to
			// implementationEventDelegate.
			for (int i = 0, length = this.implementations.Count; i < length; i++) {
				this.implementations [i].SetService (this);
			}
		}

		public Environment environment {
			get;
			internal set;
		}

		public bool IsReady () {
			return isReady;
		}

		public void Awake () {
			Context.Context context = Context.Context.GetInstance ();
			// Without the context, environment is never assigned and no adapter receives Awake.
			if (!context.HasContext (AnalyticsServiceConstants.CONTEXT_NAME)) {
				logWriter.Critical ("The context '" + AnalyticsServiceConstants.CONTEXT_NAME + "' is not defined. Analytics Service will not be initialized.");
				return;
			}

			// The stored value must be an Environment, since the unboxing cast throws otherwise.
			// When the key is absent, Production is assumed.
			if (context.ContainsData (AnalyticsServiceConstants.CONTEXT_NAME, AnalyticsServiceConstants.ENVIRONMENT)) {
				environment = (Environment)context.GetData (AnalyticsServiceConstants.CONTEXT_NAME, AnalyticsServiceConstants.ENVIRONMENT);
			} else {
				environment = Environment.Production;
			}

			for (int i = 0, length = implementations.Count; i < length; i++) {
				implementations[i].Awake ();
			}
		}

		public void Start () {
			if (!ServiceLocator.Instance.HasService<IDataStore> ()) {
				logWriter.Critical ("IDataStore is required for AnalyticsService. Please Boot this service first.");
				return;
			}

			// The store is set before any adapter starts, so GetDB returns it once events can be
			// published.
			SetDB(ServiceLocator.Instance.GetService<IDataStore> ());

			AnalyticsImplementationAbstract implementation = null;

			for (int i = 0, length = implementations.Count; i < length; i++) {
				implementation = implementations [i];

				implementation.Start ();

				// The first adapter that is not ready ends Start. Later adapters are never started
				// and isReady stays false, so every tracking call and PublishEvent is refused from
				// then on.
				if (!implementation.IsReady ()) {
					logWriter.Critical (String.Format ("'{0}' AnalyticsAdapter is not ready. Please check the Config.", implementation.GetImplementationId()));
					return;
				}
			}
			isReady = true;
		}

		public void Destroy () {
			for (int i = 0, length = implementations.Count; i < length; i++) {
				implementations[i].Destroy ();
			}
		}


		/// <summary>
		/// Skips the readiness check. Returns null when the id is null, empty or unknown, or when
		/// the adapter itself returns null.
		/// </summary>
		public object CreateServerRevenueEvent (string i_implementation, int i_amount, Dictionary<string, string> i_parameters = null) {
			object createdEvent = null;
			if (!String.IsNullOrEmpty (i_implementation)) {
				AnalyticsImplementationAbstract implementation = GetImplementationById (i_implementation);
				if (implementation != null) {
					createdEvent = implementation.CreateServerRevenueEvent (i_amount, i_parameters);
				}
			}
			return createdEvent;
		}

		public void TrackRevenue (int amount, Dictionary<string, string> parameters = null) {
			if (!CheckIfReady ()) {
				return;
			}

			for (int i = 0, length = implementations.Count; i < length; i++) {
				implementations[i].TrackRevenue (amount, parameters);
			}
		}

		public void TrackEvent (string eventName, Dictionary<string, string> eventData = null) {
			if (!CheckIfReady ()) {
				return;
			}

			for (int i = 0, length = implementations.Count; i < length; i++) {
				implementations[i].TrackEvent (eventName, eventData);
			}
		}

		public void AddConfigFromContext (string key, Func<string> data) {
			for (int i = 0, length = implementations.Count; i < length; i++) {
				implementations[i].AddConfigFromContext (key, data);
			}
		}

		public event Action<AnalyticsImplementationEvent> implementationEventDelegate;

		/// <summary>
		/// Events published before Start completes, such as an Adjust callback that arrives early,
		/// are logged and dropped rather than queued.
		/// </summary>
		public void PublishEvent (AnalyticsImplementationEvent e) {
			if (!CheckIfReady ()) {
				return;
			}

			if (implementationEventDelegate != null) {
				implementationEventDelegate (e);
			}
		}

		/// <summary>
		/// Linear search for the first adapter whose id matches exactly; returns null if none does.
		/// </summary>
		public AnalyticsImplementationAbstract GetImplementationById (string id) {
			AnalyticsImplementationAbstract implementation = null;
			for (int i = 0, length = implementations.Count; i < length; i++) {
				if (implementations[i].GetImplementationId () == id) {
					implementation = implementations [i];
					break;
				}
			}
			return implementation;
		}

		public void SetDB (IDataStore db) {
			this.db = db;
		}

		public IDataStore GetDB () {
			return db;
		}

		private bool CheckIfReady () {
			if (!isReady) {
				logWriter.Critical ("You cannot use this service, because it is not ready. Please make sure that is properly booted.");
				return false;
			}
			return true;
		}

	}

}
