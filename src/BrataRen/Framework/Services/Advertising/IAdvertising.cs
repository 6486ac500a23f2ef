/*
 * An ad network adapter: banner, interstitial and rewarded video on the network's ad units. Loads and closes are
 * answered through the callbacks given; a rewarded video's callback says whether the reward was earned. The
 * adapter reports the ads it shows to analytics.
 */
using System;
using BrataRen.Framework.Services.Analytics;

namespace BrataRen.Framework.Services.Advertising
{
	public enum BannerPosition { TopLeft, TopCenter, TopRight, Centered, BottomLeft, BottomCenter, BottomRight }

	public interface IAdvertising : IProvider, IHasOPDependency<AnalyticsService>
	{
		void ShowBanner(BannerPosition position);
		void HideBanner();
		bool IsBannerShown();

		void RequestInterstitial();
		bool IsInterstitialReady();
		void ShowInterstitial(Action onClosed);

		void RequestRewardedVideo(Action onLoaded);
		bool IsRewardedVideoReady();
		void ShowRewardedVideo(Action<bool> onClosed);
	}
}
