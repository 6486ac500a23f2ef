/*
 * Stand-in for the MoPub ads SDK (MoPub, MoPubManager). Every ad unit fills: a requested ad loads LOAD_SECONDS
 * later on the engine clock, and a shown full-screen ad is dismissed on the next frame, a rewarded one after
 * granting its reward. Banners show from when they are created until hidden or destroyed. Events come through
 * MoPubManager, as on a device. Only test code sets MoPub.noFill; then no ad loads, as with no network.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class MoPub
{
	public enum AdPosition { TopLeft, TopCenter, TopRight, Centered, BottomLeft, BottomCenter, BottomRight }

	const float LOAD_SECONDS = 1f;

	/// <summary>Set only by tests: no ad loads, as on a device without a network.</summary>
	public static bool noFill = false;

	// The SDK's state lives on its manager object, so a new scene host starts from a fresh SDK.
	static HashSet<string> loaded { get { return MoPubManager.Instance.loaded; } }
	static HashSet<string> requested { get { return MoPubManager.Instance.requested; } }
	static Dictionary<string, AdPosition> banners { get { return MoPubManager.Instance.banners; } }
	static HashSet<string> bannersShown { get { return MoPubManager.Instance.bannersShown; } }

	public static void InitializeSdk(string anyAdUnitId, bool testMode)
	{
	}

	public static void CreateBanner(string adUnitId, AdPosition position)
	{
		banners[adUnitId] = position;
		bannersShown.Add(adUnitId);
	}

	public static void ShowBanner(string adUnitId, bool shouldShow)
	{
		if (!banners.ContainsKey(adUnitId))
			return;
		if (shouldShow)
			bannersShown.Add(adUnitId);
		else
			bannersShown.Remove(adUnitId);
	}

	public static void DestroyBanner(string adUnitId)
	{
		banners.Remove(adUnitId);
		bannersShown.Remove(adUnitId);
	}

	public static bool IsBannerShowing(string adUnitId)
	{
		return bannersShown.Contains(adUnitId);
	}

	public static void RequestInterstitialAd(string adUnitId)
	{
		Request(adUnitId);
	}

	public static bool IsInterstitialReady(string adUnitId)
	{
		return loaded.Contains(adUnitId);
	}

	public static void ShowInterstitialAd(string adUnitId)
	{
		if (loaded.Remove(adUnitId))
			MoPubManager.Post(0f, () => MoPubManager.OnInterstitialDismissedEvent?.Invoke(adUnitId));
	}

	public static void RequestRewardedVideo(string adUnitId)
	{
		Request(adUnitId, () => MoPubManager.OnRewardedVideoLoadedEvent?.Invoke(adUnitId));
	}

	public static bool HasRewardedVideo(string adUnitId)
	{
		return loaded.Contains(adUnitId);
	}

	public static void ShowRewardedVideo(string adUnitId)
	{
		if (!loaded.Remove(adUnitId))
			return;
		MoPubManager.Post(0f, () =>
		{
			MoPubManager.OnRewardedVideoReceivedRewardEvent?.Invoke(adUnitId, "coins", 1f);
			MoPubManager.OnRewardedVideoClosedEvent?.Invoke(adUnitId);
		});
	}

	static void Request(string adUnitId, Action onLoaded = null)
	{
		if (noFill || loaded.Contains(adUnitId) || !requested.Add(adUnitId))
			return;
		MoPubManager.Post(LOAD_SECONDS, () =>
		{
			requested.Remove(adUnitId);
			loaded.Add(adUnitId);
			onLoaded?.Invoke();
		});
	}
}

public class MoPubManager : MonoBehaviour
{
	public static Action<string> OnInterstitialDismissedEvent;
	public static Action<string> OnRewardedVideoLoadedEvent;
	public static Action<string, string, float> OnRewardedVideoReceivedRewardEvent;
	public static Action<string> OnRewardedVideoClosedEvent;

	static MoPubManager instance;
	internal readonly HashSet<string> loaded = new HashSet<string>();
	internal readonly HashSet<string> requested = new HashSet<string>();
	internal readonly Dictionary<string, MoPub.AdPosition> banners = new Dictionary<string, MoPub.AdPosition>();
	internal readonly HashSet<string> bannersShown = new HashSet<string>();
	readonly List<KeyValuePair<float, Action>> pending = new List<KeyValuePair<float, Action>>();

	internal static MoPubManager Instance
	{
		get
		{
			if (instance == null)
			{
				var go = new GameObject("MoPubManager");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<MoPubManager>();
			}
			return instance;
		}
	}

	internal static void Post(float delay, Action callback)
	{
		Instance.pending.Add(new KeyValuePair<float, Action>(Time.time + delay, callback));
	}

	void Update()
	{
		var due = pending.FindAll(p => p.Key <= Time.time);
		pending.RemoveAll(p => p.Key <= Time.time);
		foreach (var p in due)
			p.Value();
	}
}
