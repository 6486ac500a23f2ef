/*
 * Prepares remote configuration and A/B testing. It copies the config values and services into
 * static ConfigABTestUtil fields, initializes it, and picks a backend according to the request
 * type. The backend reports back through Success and Fail. On success, the test key and variant
 * are added to the analytics context before the caller's success callback runs. AcceptTest and
 * RejectTest reach only the multiple-configuration backend, and the lifecycle methods do nothing.
 */
namespace BrataRen.Framework.ConfigABTest 
{
	using BrataRen.Framework.Services;
	using BrataRen.Framework.Services.UserService;
	using BrataRen.Framework.Services.Database;
	using System;
	using BrataRen.Framework.Services.Analytics;

	public class ConfigABTestProvider : IProvider {
		Backend _backend;
		Action _success;
		Action<Exception> _fail;
		const string ERROR_MESSAGE = "{0} is null or empty.";
		
		/// <summary>
		/// Initializes a new instance of the <see cref="BrataRen.Framework.ConfigABTest.ConfigABTestProvider"/> class.
		/// </summary>
		/// <param name="config">Config.</param>
		/// <param name="userProvider">User provider.</param>
		/// <param name="multiBackendDatabase">Multi backend database.</param>
		/// <param name="success">Success.</param>
		/// <param name="fail">Fail.</param>
		/// <param name="progress">Progress.</param>
		public ConfigABTestProvider(ConfigABTestConfig config, 
			IUserService userProvider, IDataStore multiBackendDatabase, Action success, 
			Action<Exception> fail, Action<float> progress = null) {
			ValidatePackageConfig(config);
			// These are static fields, so a second provider overwrites the first one's settings.
			// They must be set before Initialize runs.
			ConfigABTestUtil.userProvider = userProvider;
			ConfigABTestUtil.multiBackendDatabase = multiBackendDatabase;
			ConfigABTestUtil.configEP = config.configEP;
			ConfigABTestUtil.abtestEP = config.abtestEP;
			ConfigABTestUtil.appVersion = config.appVersion;
			ConfigABTestUtil.appId = config.appId;
			ConfigABTestUtil.platformId = config.platformId;
			ConfigABTestUtil.Initialize();
			_success = success;
			_fail = fail;
			// There is no default case, so an unlisted request type leaves _backend null, and
			// AcceptTest and RejectTest then do nothing.
			switch (config.requestType) {
			case RequestType.CONFIG_ONLY:
				_backend = new ConfigBackend(Success, Fail, progress);
				break;
			case RequestType.ABTEST_ONLY:
				_backend = new ABTestBackend(Success, Fail, progress);
				break;
			case RequestType.CONFIG_ABTEST:
				_backend = new ConfigABTestBackend(Success, Fail, progress);
				break;
			case RequestType.ABTEST_MULTIPLECONFIG:
				_backend = new ABTestMultipleConfigurationBackend(Success, Fail, progress);
				break;
			}
		}
		
		/// <summary>
		/// Notifies listener/backend about the User AB test results that he has accepted
		/// </summary>
		public void AcceptTest()
		{
			try
			{
				// The exact-type check excludes subclasses. Any exception from NotifyStatus is
				// swallowed, so the caller gets no signal either way.
				if(_backend != null && _backend.GetType () == typeof(ABTestMultipleConfigurationBackend))
				{
					((ABTestMultipleConfigurationBackend)_backend).NotifyStatus(true);
				}
			}
			catch(Exception)
			{
				// do nothing
			}
		}
		
		
		/// <summary>
		/// Notifies listener/backend about the User AB test results that he has rejected
		/// </summary>
		public void RejectTest()
		{
			try
			{
				if(_backend != null && _backend.GetType () == typeof(ABTestMultipleConfigurationBackend))
				{
					((ABTestMultipleConfigurationBackend)_backend).NotifyStatus(false);
				}
			}
			catch(Exception)
			{
				// do nothing
			}
		}

		/// <summary>
		/// All setup happens in the constructor, so these lifecycle hooks have nothing to do.
		/// </summary>
		public void Awake() {
		}
		
		public void Start() {
		}
		
		public void Destroy() {
		}

		void Success() {
			UnityEngine.Debug.Log ("internal");
			// The test key and variant key are registered with AnalyticsService before the
			// caller's callback runs. Code that reacts to success therefore already sees them in
			// the analytics context.
			ServiceLocator.Instance.GetService<AnalyticsService> ().AddConfigFromContext ("test_key", ConfigABTestUtil.GetABTestKey);
			ServiceLocator.Instance.GetService<AnalyticsService> ().AddConfigFromContext ("variant_key", ConfigABTestUtil.GetABTestVariantKey);
			if (_success != null) {
				_success();
			}
		}

		void Fail(System.Exception exception) {
			UnityEngine.Debug.Log ("internal: " + exception.Message);
			if (_fail != null) {
				_fail (exception);
			}
		}
		
		/// <summary>
		/// Throws on the first missing value. CONFIG_ONLY needs the config endpoint, ABTEST_ONLY
		/// needs the A/B test endpoint, and CONFIG_ABTEST needs both. Every type needs an app
		/// version, app id and platform id.
		/// </summary>
		void ValidatePackageConfig(ConfigABTestConfig config) {
			if (config.requestType == RequestType.CONFIG_ONLY || 
			    config.requestType == RequestType.CONFIG_ABTEST) {
				if (string.IsNullOrEmpty(config.configEP)) {
					throw new Exception(string.Format(ERROR_MESSAGE, "Configuration end point"));										
				}
			
			}
			if (config.requestType == RequestType.ABTEST_ONLY ||
			    config.requestType == RequestType.CONFIG_ABTEST) {
				if (string.IsNullOrEmpty(config.abtestEP)) {
					throw new Exception(string.Format(ERROR_MESSAGE, "A/B Test end point"));										
				}
			}

			if (string.IsNullOrEmpty(config.appVersion)) {
				throw new Exception(string.Format(ERROR_MESSAGE, "App version"));					
			}

			if (string.IsNullOrEmpty(config.appId)) {
				throw new Exception(string.Format(ERROR_MESSAGE, "App Id"));				
			}

			if (string.IsNullOrEmpty(config.platformId)) {		
				throw new Exception(string.Format(ERROR_MESSAGE, "Platform Id"));				
			}
		}
	}
}
