/*
 * Base class for the analytics adapters that AnalyticsService drives. The service injects itself
 * through SetService and then calls Awake, Start and Destroy during its own lifecycle. Subclasses
 * set isReady in Start. The generic helpers read one key from the shared analytics context into a
 * field, following the Required and Nullable bit flags.
 */
using System;
using System.Collections.Generic;

using BrataRen.Framework.Logger;
using BrataRen.Framework.Context;
using BrataRen.Framework.Services.Database;

namespace BrataRen.Framework.Services.Analytics{
	public abstract class AnalyticsImplementationAbstract {

		protected AnalyticsService service;
		/// <summary>
		/// Stays false unless a subclass sets it; the service reads it right after calling Start.
		/// </summary>
		protected bool isReady;
		protected LogWriter logWriter;

		protected readonly string CONTEXT_DOES_NOT_CONTAIN_MANDOTARY_X = "The context does not contain mandotary property '{0}'. Analytics Service will not be initialized.";
		protected readonly string CONTEXT_DOES_NOT_CONTAIN_A_VALID_X_TYPE_Y = "The context does not contain a valid {0}. It should be type of {1}.";

		public abstract object CreateServerRevenueEvent(int i_amount, Dictionary<string, string> i_parameters = null);

		public abstract void TrackRevenue (int amount, Dictionary<string, string> parameters = null);

		public abstract void TrackEvent (string eventName, Dictionary<string, string> eventData = null);

		public abstract void AddConfigFromContext(string key, Func<string> data);

		public abstract string GetImplementationId ();

		public virtual void SetService (AnalyticsService service) {
			this.service = service;
		}

		public AnalyticsService GetService () {
			return service;
		}

		public virtual void Start () {
		}

		public virtual void Awake () {
		}

		public virtual void Destroy () {
		}

		public bool IsReady () {
			return isReady;
		}

		/// <summary>
		/// Created lazily on first use and keyed by the concrete runtime type rather than this base
		/// class.
		/// </summary>
		protected LogWriter GetLogger () {
			if (logWriter == null) {
				logWriter = GGLogger.GetLogWriter(this.GetType ());
			}
			return logWriter;
		}

		/// <summary>
		/// If the key is absent, returns false when Required is set, otherwise true with configVar
		/// untouched. If the key is present but null or not castable to T (the as cast yields null
		/// for both), returns false unless Nullable is set, in which case configVar is overwritten
		/// with null. Otherwise configVar receives the value.
		/// </summary>
		protected bool SetConfigFromContext<T>(ref T configVar, string contextKey, int options = 0) where T : class {
			var context = Context.Context.GetInstance ();

			if (!context.ContainsData (AnalyticsServiceConstants.CONTEXT_NAME, contextKey)) {
				if (CheckOption (options, ConfigOptions.Required)) {
					GetLogger().Critical(String.Format(CONTEXT_DOES_NOT_CONTAIN_MANDOTARY_X, contextKey));
					return false;
				}
				return true;
			}

			var newData = context.GetData (AnalyticsServiceConstants.CONTEXT_NAME, contextKey) as T;
			if (newData == null) {
				if (CheckOption (options, ConfigOptions.Nullable)) {
					
				} else {
					GetLogger().Critical(String.Format(CONTEXT_DOES_NOT_CONTAIN_A_VALID_X_TYPE_Y, contextKey, typeof(T)));
					return false;
				}
			}
			configVar = newData; 
			return true;
		}

		/// <summary>
		/// Same rules as SetConfigFromContext, with the extra IComparable constraint on T.
		/// </summary>
		protected bool SetConfigEnumFromContext<T>(ref T configVar, string contextKey, int options = 0) where T : class,IComparable {
			var context = Context.Context.GetInstance ();

			if (!context.ContainsData (AnalyticsServiceConstants.CONTEXT_NAME, contextKey)) {
				if (CheckOption (options, ConfigOptions.Required)) {
					GetLogger().Critical(String.Format(CONTEXT_DOES_NOT_CONTAIN_MANDOTARY_X, contextKey));
					return false;
				}
				return true;
			}

			var newData = context.GetData (AnalyticsServiceConstants.CONTEXT_NAME, contextKey) as T;
			if (newData == null) {
				if (CheckOption (options, ConfigOptions.Nullable)) {
					
				} else {
					GetLogger().Critical(String.Format(CONTEXT_DOES_NOT_CONTAIN_A_VALID_X_TYPE_Y, contextKey, typeof(T)));
					return false;
				}
			}
			configVar = newData; 
			return true;
		}

		/// <summary>
		/// True only when every bit of option is set in options. With options 3 (Required |
		/// Nullable), checking 1 gives 3 &amp; 1 = 1, true; with options 2, 2 &amp; 1 = 0, false.
		/// </summary>
		protected bool CheckOption (int options, int option) {
			return ((options & option) == option);
		}

	}
}
