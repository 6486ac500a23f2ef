/*
 * Ads through the MoPub SDK. The ad-unit ids come from idMap under the banner type, each interstitial type and
 * the rewarded type. A banner moves by being made again at the new position. Each banner made, full-screen ad
 * shown and reward earned is tracked as an "ad_impression" analytics event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrataRen.Framework.Services.Analytics;

namespace BrataRen.Framework.Services.Advertising
{
	public class MoPubAdapter : IAdvertising
	{
		readonly string bannerUnit;
		readonly string[] interstitialUnits;
		readonly string rewardedUnit;
		readonly bool testMode;
		AnalyticsService analytics;
		/// <summary>
		/// Stays null until the first ShowBanner, so that first call always creates the banner.
		/// </summary>
		BannerPosition? bannerPosition;
		/// <summary>
		/// Each close callback is held from its show until the SDK's close event for its unit.
		/// </summary>
		Action onInterstitialClosed;
		Action onRewardedLoaded;
		Action<bool> onRewardedClosed;
		/// <summary>
		/// Reset at each show, set by the reward event, and passed to onRewardedClosed at close; a
		/// reward event arriving after close finds no callback to inform.
		/// </summary>
		bool rewardEarned;

		/// <summary>
		/// Every type given must be a key of idMap, or the indexer throws KeyNotFoundException
		/// here.
		/// </summary>
		public MoPubAdapter(Dictionary<string, string> idMap, string bannerType, bool autoRefresh, string[] interstitialTypes, bool testMode, string rewardedType = "REWARDED_VIDEO")
		{
			bannerUnit = idMap[bannerType];
			interstitialUnits = interstitialTypes.Select(type => idMap[type]).ToArray();
			rewardedUnit = idMap[rewardedType];
			this.testMode = testMode;
		}

		public void RegisterProvider(AnalyticsService provider)
		{
			analytics = provider;
		}

		public void Awake()
		{
			// The handlers added here are removed in Destroy.
			MoPubManager.OnInterstitialDismissedEvent += OnInterstitialDismissed;
			MoPubManager.OnRewardedVideoLoadedEvent += OnRewardedVideoLoaded;
			MoPubManager.OnRewardedVideoReceivedRewardEvent += OnRewardedVideoReceivedReward;
			MoPubManager.OnRewardedVideoClosedEvent += OnRewardedVideoClosed;
			MoPub.InitializeSdk(bannerUnit, testMode);
		}

		public void Start() { }

		public void Destroy()
		{
			MoPubManager.OnInterstitialDismissedEvent -= OnInterstitialDismissed;
			MoPubManager.OnRewardedVideoLoadedEvent -= OnRewardedVideoLoaded;
			MoPubManager.OnRewardedVideoReceivedRewardEvent -= OnRewardedVideoReceivedReward;
			MoPubManager.OnRewardedVideoClosedEvent -= OnRewardedVideoClosed;
		}

		public void ShowBanner(BannerPosition position)
		{
			// A different position, or none yet, destroys and recreates the banner; the same
			// position only shows it again. The cast keeps the enum's number, so BannerPosition's
			// order must match MoPub.AdPosition's.
			if (bannerPosition != position)
			{
				MoPub.DestroyBanner(bannerUnit);
				MoPub.CreateBanner(bannerUnit, (MoPub.AdPosition)position);
				bannerPosition = position;
				Track("banner", bannerUnit);
			}
			MoPub.ShowBanner(bannerUnit, true);
		}

		public void HideBanner()
		{
			MoPub.ShowBanner(bannerUnit, false);
		}

		public bool IsBannerShown()
		{
			return MoPub.IsBannerShowing(bannerUnit);
		}

		public void RequestInterstitial()
		{
			// Loads on every interstitial unit, so whichever fills first can be shown.
			foreach (var unit in interstitialUnits)
				MoPub.RequestInterstitialAd(unit);
		}

		public bool IsInterstitialReady()
		{
			return interstitialUnits.Any(MoPub.IsInterstitialReady);
		}

		public void ShowInterstitial(Action onClosed)
		{
			// First throws InvalidOperationException when no unit is ready, so IsInterstitialReady
			// must be true beforehand, as AdService.CanShowInterstitial checks.
			string unit = interstitialUnits.First(MoPub.IsInterstitialReady);
			onInterstitialClosed = onClosed;
			MoPub.ShowInterstitialAd(unit);
			Track("interstitial", unit);
		}

		public void RequestRewardedVideo(Action onLoaded)
		{
			// Only the latest onLoaded is kept; it is not cleared, so it runs on each later load
			// of the rewarded unit.
			onRewardedLoaded = onLoaded;
			MoPub.RequestRewardedVideo(rewardedUnit);
		}

		public bool IsRewardedVideoReady()
		{
			return MoPub.HasRewardedVideo(rewardedUnit);
		}

		public void ShowRewardedVideo(Action<bool> onClosed)
		{
			onRewardedClosed = onClosed;
			rewardEarned = false;
			MoPub.ShowRewardedVideo(rewardedUnit);
			Track("rewarded_video", rewardedUnit);
		}

		void OnInterstitialDismissed(string adUnitId)
		{
			// Dismissals of units this adapter does not own are ignored.
			if (!interstitialUnits.Contains(adUnitId))
				return;
			// The callback is cleared before it runs, so a repeated dismiss event does not call it
			// twice.
			var closed = onInterstitialClosed;
			onInterstitialClosed = null;
			closed?.Invoke();
		}

		void OnRewardedVideoLoaded(string adUnitId)
		{
			if (adUnitId == rewardedUnit)
				onRewardedLoaded?.Invoke();
		}

		void OnRewardedVideoReceivedReward(string adUnitId, string label, float amount)
		{
			if (adUnitId != rewardedUnit)
				return;
			rewardEarned = true;
			Track("rewarded_video_reward", adUnitId);
		}

		void OnRewardedVideoClosed(string adUnitId)
		{
			if (adUnitId != rewardedUnit)
				return;
			// Cleared before the call, as for interstitials, so the callback fires once per show.
			var closed = onRewardedClosed;
			onRewardedClosed = null;
			closed?.Invoke(rewardEarned);
		}

		void Track(string adType, string adUnitId)
		{
			// Without a registered analytics service nothing is tracked; otherwise the event
			// carries ad_type and ad_unit.
			if (analytics != null)
				analytics.TrackEvent("ad_impression", new Dictionary<string, string> { { "ad_type", adType }, { "ad_unit", adUnitId } });
		}
	}
}
