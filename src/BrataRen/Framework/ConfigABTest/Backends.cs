/*
 * The four request flows ConfigABTestProvider chooses from. Each starts in its constructor and
 * ends in success or fail: the remote configuration is fetched from configEP, the AB assignment
 * by pinging abtestEP and then posting to abtestEP/abtest; both are stored through
 * ConfigABTestUtil.
 */
namespace BrataRen.Framework.ConfigABTest
{
	using RSG;
	using System;
	using System.Collections.Generic;

	public class ConfigBackend : Backend {
		public ConfigBackend(Action success, Action<Exception> fail, Action<float> progress) : base(progress) {
			Request(ConfigABTestUtil.configEP, ConfigABTestUtil.GetRequestData())
				.Done(config => { ConfigABTestUtil.SetConfig(config); success(); }, fail);
		}
	}

	public class ABTestBackend : Backend {
		public ABTestBackend(Action success, Action<Exception> fail, Action<float> progress) : base(progress) {
			RequestABTest().Done(assignment => { ConfigABTestUtil.SetABTest(assignment); success(); }, fail);
		}

		protected IPromise<string> RequestABTest() {
			return Ping().Then(pong => Request(ConfigABTestUtil.abtestEP + "/abtest", ConfigABTestUtil.GetRequestData()));
		}
	}

	public class ConfigABTestBackend : ABTestBackend {
		public ConfigABTestBackend(Action success, Action<Exception> fail, Action<float> progress) : base(() => new ConfigBackend(success, fail, progress), fail, progress) {
		}
	}

	/// <summary>An AB test whose variants are configurations the user may accept or reject; the answer is posted back.</summary>
	public class ABTestMultipleConfigurationBackend : ABTestBackend {
		public ABTestMultipleConfigurationBackend(Action success, Action<Exception> fail, Action<float> progress) : base(success, fail, progress) {
		}

		public void NotifyStatus(bool accepted) {
			Request(ConfigABTestUtil.abtestEP + "/abtest/status", ConfigABTestUtil.GetRequestData(new Dictionary<string, object> {
				{ "test_key", ConfigABTestUtil.GetABTestKey() },
				{ "variant_key", ConfigABTestUtil.GetABTestVariantKey() },
				{ "accepted", accepted }
			}));
		}
	}
}
