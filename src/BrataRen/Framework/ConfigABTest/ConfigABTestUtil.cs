/*
 * What the config/AB-test backends share: the endpoints and app identity copied from the
 * ConfigABTestConfig, the user service and data store, and the user's AB assignment (test key and
 * variant key) and remote configuration, kept in that data store. The assignment is read from the
 * store each time, so analytics payloads carry the latest one.
 */
namespace BrataRen.Framework.ConfigABTest
{
	using System.Text;
	using System.Collections.Generic;
	using Newtonsoft.Json;
	using BrataRen.Framework.Services.UserService;
	using BrataRen.Framework.Services.Database;

	public enum RequestType { CONFIG_ONLY, ABTEST_ONLY, CONFIG_ABTEST, ABTEST_MULTIPLECONFIG }

	public class ConfigABTestConfig {
		public RequestType requestType;
		public string configEP;
		public string abtestEP;
		public string appVersion;
		public string appId;
		public string platformId;
	}

	public static class ConfigABTestUtil {
		const string FIRST_RUN_KEY = "abtest_has_run";
		const string TEST_KEY = "abtest_test_key";
		const string VARIANT_KEY = "abtest_variant_key";
		const string CONFIG_KEY = "abtest_config";

		public static IUserService userProvider;
		public static IDataStore multiBackendDatabase;
		public static string configEP;
		public static string abtestEP;
		public static string appVersion;
		public static string appId;
		public static string platformId;

		/// <summary>True when no earlier run had initialized the AB test on this store.</summary>
		public static bool IsFirstRun { get; private set; }

		public static void Initialize() {
			IsFirstRun = !multiBackendDatabase.HasKey(FIRST_RUN_KEY);
			multiBackendDatabase.SetBool(FIRST_RUN_KEY, true);
		}

		public static string GetABTestKey() {
			return multiBackendDatabase.GetString(TEST_KEY, string.Empty);
		}

		public static string GetABTestVariantKey() {
			return multiBackendDatabase.GetString(VARIANT_KEY, string.Empty);
		}

		/// <summary>The body of every backend request: who asks, for which app and platform, plus extra fields.</summary>
		internal static byte[] GetRequestData(Dictionary<string, object> extra = null) {
			var data = new Dictionary<string, object> {
				{ "user_id", userProvider.GetUserID() },
				{ "app_id", appId },
				{ "app_version", appVersion },
				{ "platform_id", platformId }
			};
			if (extra != null)
				foreach (var pair in extra)
					data[pair.Key] = pair.Value;
			return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(data));
		}

		/// <summary>Stores the assignment the AB server answered: {"test_key": ..., "variant_key": ...}.</summary>
		internal static void SetABTest(string response) {
			var assignment = JsonConvert.DeserializeObject<Dictionary<string, string>>(response);
			multiBackendDatabase.SetString(TEST_KEY, assignment["test_key"]);
			multiBackendDatabase.SetString(VARIANT_KEY, assignment["variant_key"]);
		}

		internal static void SetConfig(string response) {
			multiBackendDatabase.SetString(CONFIG_KEY, response);
		}
	}
}
