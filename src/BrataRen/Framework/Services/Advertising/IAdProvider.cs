/*
 * The game's ad manager: banner, interstitial and rewarded video. LoadVideoEventHandler fires when a rewarded video
 * has loaded; IsProcessing is true while a full-screen ad is on screen. It sits in BrataRen.Framework.Services,
 * which its users see without importing the Advertising namespace.
 */
using System;
using BrataRen.Framework.Services.Advertising;

namespace BrataRen.Framework.Services
{
	public interface IAdProvider
	{
		event Action LoadVideoEventHandler;

		void ShowBanner();
		void HideBanner();
		void SetBannerPosition(BannerPosition position);
		bool IsBannerShown();

		void PrepareInterstitial();
		bool CanShowInterstitial();
		void ShowInterstitial();

		void PrepareRewardedVideo();
		bool CanShowRewardedVideo();
		void ShowRewardedVideo(Action onRewarded);

		bool IsProcessing();
		void RemoveLoadVideoEventHandler();
		bool HasLoadVideoEventHandler();
	}
}
