// Stand-in for the IronSource ads SDK (an ad service, not the service): ads are ready unless the
// host says not; a shown ad raises the SDK's events on a later frame, as the SDK does, and one that
// is not ready shows nothing.
using System;
using UnityEngine;

public class IronSourcePlacement
{
	readonly string placementName;

	public IronSourcePlacement(string placementName)
	{
		this.placementName = placementName;
	}

	public string getPlacementName()
	{
		return placementName;
	}

	public override string ToString()
	{
		return placementName;
	}
}

public class IronSourceError
{
}

public static class IronSourceEvents
{
	// The availability, load-failed and ready events are the SDK's own loading news: ads here are
	// always loaded, so the stand-in never raises them.
#pragma warning disable CS0414
	public static event Action<bool> onRewardedVideoAvailabilityChangedEvent;
	public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
	public static event Action onRewardedVideoAdStartedEvent;
	public static event Action onRewardedVideoAdEndedEvent;
	public static event Action onRewardedVideoAdClosedEvent;
	public static event Action<IronSourceError> onInterstitialAdLoadFailedEvent;
	public static event Action onInterstitialAdReadyEvent;
	public static event Action onInterstitialAdClosedEvent;
#pragma warning restore CS0414

	internal static void RewardedVideoShown(string placement)
	{
		onRewardedVideoAdStartedEvent?.Invoke();
		onRewardedVideoAdEndedEvent?.Invoke();
		onRewardedVideoAdRewardedEvent?.Invoke(new IronSourcePlacement(placement));
		onRewardedVideoAdClosedEvent?.Invoke();
	}

	internal static void InterstitialClosed()
	{
		onInterstitialAdClosedEvent?.Invoke();
	}

	internal static void Reset()
	{
		onRewardedVideoAvailabilityChangedEvent = null;
		onRewardedVideoAdRewardedEvent = null;
		onRewardedVideoAdStartedEvent = null;
		onRewardedVideoAdEndedEvent = null;
		onRewardedVideoAdClosedEvent = null;
		onInterstitialAdLoadFailedEvent = null;
		onInterstitialAdReadyEvent = null;
		onInterstitialAdClosedEvent = null;
	}
}

public class IronSource
{
	static IronSource agent = new IronSource();

	public static IronSource Agent { get { return agent; } }

	/// <summary>What the host has the SDK report.</summary>
	public bool InterstitialReady = true, RewardedVideoReady = true;
	public string AppKey { get; private set; }
	public int InterstitialsShown { get; private set; }

	public void init(string appKey)
	{
		AppKey = appKey;
	}

	public void onApplicationPause(bool isPaused)
	{
	}

	public bool isInterstitialReady()
	{
		return InterstitialReady;
	}

	/// <summary>An ad that is not ready is not shown, and raises no event.</summary>
	public void showInterstitial()
	{
		if (!InterstitialReady)
			return;
		InterstitialsShown++;
		EngineLoop.Later(IronSourceEvents.InterstitialClosed);
	}

	public bool isRewardedVideoAvailable()
	{
		return RewardedVideoReady;
	}

	public void showRewardedVideo(string placementName)
	{
		if (!RewardedVideoReady)
			return;
		EngineLoop.Later(() => IronSourceEvents.RewardedVideoShown(placementName));
	}

	internal static void Reset()
	{
		agent = new IronSource();
		IronSourceEvents.Reset();
	}
}
