/*
 * Decides when to show an IronSource interstitial. It tracks two counters, levels and minutes
 * since the last one, and each write saves them to PlayerPrefs. The private constructor subscribes
 * to the SDK's ready, load-failed and closed events once, because the instance is a singleton.
 * Closing an ad resets both counters and calls back the map controller that TryToShowInterstitial
 * stored.
 */
using UnityEngine;
using UnityEngine.Analytics.Experimental;

public class InterstitialsManager
{
	private int minutesFromLastInterstitial;
	mapSceneController mapController;
	
	private int levelsFromLastInterstitial;
	/// <summary>
	/// The getter returns the cached value, which the constructor loads from PlayerPrefs with a
	/// default of 0. Writes go to PlayerPrefs at once.
	/// </summary>
	public int MinutesFromLastInterstitial {
		get {
			
			return minutesFromLastInterstitial;
		}
		set {
			minutesFromLastInterstitial = value;
			PlayerPrefs.SetInt("minutesFromLastInterstitial",minutesFromLastInterstitial);
		}
	}
	
	public int LevelsFromLastInterstitial {
		get {
			return levelsFromLastInterstitial;
		}
		set {
			levelsFromLastInterstitial = value;
			PlayerPrefs.SetInt("levelsFromLastInterstitial",levelsFromLastInterstitial);
		}
	}
	
	/// <summary>
	/// Cleared by the ready and load-failed events. Nothing in this class sets it to true.
	/// </summary>
	public bool isLoadingInterstitial;
	
	private static InterstitialsManager m_Instance;
	
	private InterstitialsManager ()
	{
	
		isLoadingInterstitial=false;

		IronSourceEvents.onInterstitialAdLoadFailedEvent += InterstitialAdLoadFailedEvent;
		IronSourceEvents.onInterstitialAdReadyEvent += InterstitialAdReadyEvent;
		IronSourceEvents.onInterstitialAdClosedEvent += InterstitialAdClosedEvent;
		
		minutesFromLastInterstitial=PlayerPrefs.GetInt("minutesFromLastInterstitial",0);
		levelsFromLastInterstitial=PlayerPrefs.GetInt("levelsFromLastInterstitial",0);
	}
	
	public static InterstitialsManager Instance
	{
		get
		{
			if(m_Instance==null)
				m_Instance=new InterstitialsManager();
			return m_Instance;
		}
	}
	
	void InterstitialAdReadyEvent ()
	{
		this.isLoadingInterstitial=false;
	}
	
	void InterstitialAdLoadFailedEvent (IronSourceError error)
	{
		this.isLoadingInterstitial=false;
	}
	
	/// <summary>
	/// Assigning through the properties also saves the zeros to PlayerPrefs. The callback uses the
	/// controller stored when the ad was shown.
	/// </summary>
	void InterstitialAdClosedEvent ()
	{
		this.MinutesFromLastInterstitial=0;
		this.LevelsFromLastInterstitial=0;
		this.mapController.AfterInterstitial();
	}
	
	/// <summary>
	/// Shows an ad only when ads are not removed, one is loaded, and the level count, highest
	/// completed level and minutes all reach their remote thresholds. hasMadePurchases is read but
	/// not part of the condition.
	/// </summary>
	public bool TryToShowInterstitial (mapSceneController c)
	{
		bool hasMadePurchases=UserManager.Instance.HasMadePurchases;
		bool hasRemovedAds=UserManager.Instance.Hasadsremoved;
		
		bool isAvailable=IronSource.Agent.isInterstitialReady();
		int minLevels=RemoteSettingsManager.Instance.GetInt("InterstitialsMinimumLevelsCount");
		int minMinutes=RemoteSettingsManager.Instance.GetInt("InterstitialsMinimumIntervalMinutes");
		
		int minLevelIndex=RemoteSettingsManager.Instance.GetInt("InterstitialLevelFrom");
		int highestCompletedLevelIndex=ScoreManager.Instance.HighestCompletedLevelIndex;
		
		
		// Every condition must hold. Example: with minLevels 3, one level played since the last ad
		// blocks the ad even when the minute and level-index thresholds are met.
		if(hasRemovedAds==false && isAvailable && this.LevelsFromLastInterstitial>=minLevels && highestCompletedLevelIndex >= minLevelIndex && this.MinutesFromLastInterstitial>=minMinutes)
		{

			MusicManager.Instance.StopImmediatelly();
		
			AnalyticsEvent.AdStart(false);
			IronSource.Agent.showInterstitial ();
			// Stored so the closed event can notify the scene that opened the ad.
			this.mapController=c;
			return true;
		}
		return false;
	}
	
	
}
