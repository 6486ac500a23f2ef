/*
 * Keys under which the analytics adapters read their settings from the shared context, all stored
 * in the CONTEXT_NAME section, plus the bit flags that the config helpers accept.
 */
namespace BrataRen.Framework.Services.Analytics {

	public static class AnalyticsServiceConstants {

		public static readonly string CONTEXT_NAME = "AnalyticsService";
		public static readonly string APPLICATION_ID = "ApplicationId";
		public static readonly string APPLICATION_VERSION = "ApplicationVersion";
		public static readonly string USER_UNIQUE_ID = "UserUniqueId";
		public static readonly string IDFA = "IDFA";
		public static readonly string PAYLOAD_EXTRAS = "PayloadExtras";
		public static readonly string ADJUST_APP_TOKEN = "AdjustAppToken";
		public static readonly string ADJUST_REVENUE_EVENT_TOKEN = "AdjustRevenueEventToken";
		public static readonly string ADJUST_ATTRIBUTION_EVENT_TOKEN = "AdjustAttributionEventToken";
		public static readonly string ADJUST_CUSTOM_EVENT_TOKEN_MAP = "AdjustCustomEventTokenMap";
		public static readonly string ENVIRONMENT = "Environment";
		public static readonly string BUFFER_TYPE = "BufferType";
	}

	/// <summary>
	/// Flags combine with |, so Required | Nullable is 3. They are static readonly ints rather than
	/// constants, so they cannot appear in case labels.
	/// </summary>
	public static class ConfigOptions {
		public static readonly int None = 0;
		public static readonly int Required = 1 << 0;
		public static readonly int Nullable = 1 << 1;
	}

}
