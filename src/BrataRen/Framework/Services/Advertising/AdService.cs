/*
 * The ad manager over the registered ad network (IAdvertising). A player who bought remove-ads
 * (DataProvider.IsRemoveAds) gets no banner and no interstitial; rewarded videos stay, since the player asks for
 * them. A rewarded video calls back only when it was watched to the reward, and the next one is then loaded.
 */
using System;
using BrataRen.CityMerge.Data;
using BrataRen.Framework.Services.Advertising;

namespace BrataRen.Framework.Services
{
	public class AdService : IAdProvider, IProvider
	{
		public event Action LoadVideoEventHandler;

		IAdvertising ads;
		DataProvider dataProvider;
		BannerPosition bannerPosition = BannerPosition.BottomCenter;
		bool processing;

		public void Awake() { }

		public void Start()
		{
			ads = ServiceLocator.Instance.GetService<IAdvertising>();
			dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
		}

		public void Destroy() { }

		public void ShowBanner()
		{
			if (!dataProvider.IsRemoveAds())
				ads.ShowBanner(bannerPosition);
		}

		public void HideBanner()
		{
			ads.HideBanner();
		}

		public void SetBannerPosition(BannerPosition position)
		{
			bannerPosition = position;
			if (ads.IsBannerShown())
				ads.ShowBanner(position);
		}

		public bool IsBannerShown()
		{
			return ads.IsBannerShown();
		}

		public void PrepareInterstitial()
		{
			if (!dataProvider.IsRemoveAds())
				ads.RequestInterstitial();
		}

		public bool CanShowInterstitial()
		{
			return !dataProvider.IsRemoveAds() && !processing && ads.IsInterstitialReady();
		}

		public void ShowInterstitial()
		{
			if (!CanShowInterstitial())
				return;
			processing = true;
			ads.ShowInterstitial(() => processing = false);
		}

		public void PrepareRewardedVideo()
		{
			ads.RequestRewardedVideo(() => { if (LoadVideoEventHandler != null) LoadVideoEventHandler(); });
		}

		public bool CanShowRewardedVideo()
		{
			return !processing && ads.IsRewardedVideoReady();
		}

		public void ShowRewardedVideo(Action onRewarded)
		{
			if (!CanShowRewardedVideo())
				return;
			processing = true;
			ads.ShowRewardedVideo(rewarded =>
			{
				processing = false;
				if (rewarded && onRewarded != null)
					onRewarded();
				PrepareRewardedVideo();
			});
		}

		public bool IsProcessing()
		{
			return processing;
		}

		public void RemoveLoadVideoEventHandler()
		{
			LoadVideoEventHandler = null;
		}

		public bool HasLoadVideoEventHandler()
		{
			return LoadVideoEventHandler != null;
		}
	}
}
