/*
 * MoPub ad-unit ids by ad type (redacted placeholders) and whether the SDK runs in test mode.
 */
using System.Collections.Generic;

namespace BrataRen.Framework.Services.Advertising
{
	public static class MoPubAdConfig
	{
		public static readonly Dictionary<string, string> IDs = new Dictionary<string, string>
		{
			{ "BANNER", "YOUR_MOPUB_BANNER_AD_UNIT_ID" },
			{ "INTERSTITIAL", "YOUR_MOPUB_INTERSTITIAL_AD_UNIT_ID" },
			{ "REWARDED_VIDEO", "YOUR_MOPUB_REWARDED_VIDEO_AD_UNIT_ID" },
		};

		public static readonly bool TestMode = false;
	}
}
