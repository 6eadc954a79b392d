/*
 * Wraps the ad SDK's rewarded video flow behind a lazily built singleton. PlayRewardedAd silences
 * game audio and asks the SDK to show a placement. The SDK later calls the private handlers
 * subscribed in the constructor. On a reward, the handler updates per-day counters kept in
 * PlayerPrefs, grants what the placement name selects, restores audio and notifies the single
 * listener. IsAvailable and IsFCAvailable read the same PlayerPrefs keys to gate further ads by
 * SDK readiness, daily caps and a minimum interval taken from remote settings.
 */
using System;
using UnityEngine;
using UnityEngine.Analytics.Experimental;

public class RewardedVideoManager
{
    /// <summary>
    /// Implemented by a caller that needs to know when a rewarded ad has paid out; only one
    /// listener is held at a time, set through the Listener property.
    /// </summary>
    public interface IRewardedVideoManagerListener
    {
        void onAdFinished();
    }

    int minutesFromLastRewarded;
    IRewardedVideoManagerListener listener;
    public GameController gamecontroller;
    /// <summary>
    /// Volumes captured from the game controller before an ad starts and handed back to it after
    /// the reward.
    /// </summary>
    float[] volumes;

    private static RewardedVideoManager m_Instance;


    /// <summary>
    /// Private so the handlers below are subscribed only through Instance; a second instance would
    /// add a second set of handlers, and each reward would then be granted twice.
    /// </summary>
    private RewardedVideoManager()
    {

        IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += RewardedVideoAvailabilityChangedEvent;
        IronSourceEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent;
        IronSourceEvents.onRewardedVideoAdStartedEvent += RewardedVideoAdStarted;
        IronSourceEvents.onRewardedVideoAdEndedEvent += RewardedVideoAdEnded;
        IronSourceEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosed;

        Debug.Log("Rewarded Video Manager Is On");
    }


    public static RewardedVideoManager Instance
    {
        get
        {
            // Lazy creation with no locking. The SDK subscriptions happen on first access, so
            // Instance has to be touched before ad events can be handled.
            if (m_Instance == null)
            {
                m_Instance = new RewardedVideoManager();
            }
            return m_Instance;
        }
    }

    private void UpdateRewardedCount()
    {
        // The date is stored as a tick-count string. When the key is missing, 0 ticks gives
        // DateTime.MinValue, which never matches today, so the first reward starts the count at 1.
        DateTime lastRewardedDate = new DateTime(Convert.ToInt64(PlayerPrefs.GetString("RewardedDate", "0")));
        DateTime nowDate = DateTime.Now;
        // Same calendar day: a count of 2 becomes 3. Any other day restarts the count at 1. Only
        // the date part is compared, so the day rolls over at local midnight.
        if (nowDate.Date.Equals(lastRewardedDate.Date))
        {
            int currentCount = PlayerPrefs.GetInt("rewardedCntr", 0);
            PlayerPrefs.SetInt("rewardedCntr", currentCount + 1);
        }
        else
        {
            PlayerPrefs.SetInt("rewardedCntr", 1);
        }
        // Written on every reward, whatever the placement, so IsAvailable and IsFCAvailable both
        // measure their interval from this time.
        PlayerPrefs.SetString("RewardedDate", nowDate.Ticks.ToString());

    }

    /// <summary>
    /// Same per-day counting as UpdateRewardedCount but under its own keys. It is called only for
    /// placements that fall into the default branch of the reward switch.
    /// </summary>
    private void UpdateFreeCoinsCount()
    {
        DateTime lastRewardedDate = new DateTime(Convert.ToInt64(PlayerPrefs.GetString("FCRewardedDate", "0")));
        DateTime nowDate = DateTime.Now;
        if (nowDate.Date.Equals(lastRewardedDate.Date))
        {
            int currentCount = PlayerPrefs.GetInt("FCrewardedCntr", 0);
            PlayerPrefs.SetInt("FCrewardedCntr", currentCount + 1);
        }
        else
        {
            PlayerPrefs.SetInt("FCrewardedCntr", 1);
        }
        PlayerPrefs.SetString("FCRewardedDate", nowDate.Ticks.ToString());
    }

    void IronSourceEvents_onRewardedVideoAdClosedEvent()
    {
    }

    /// <summary>
    /// Audio is handled before the ad is shown. With a game controller, its volumes are saved and
    /// restored after the reward; without one, the music manager is stopped and later restarted.
    /// placement selects both the SDK placement and, once rewarded, which branch of the reward
    /// switch runs.
    /// </summary>
    public void PlayRewardedAd(string placement)
    {
        if (gamecontroller != null)
        {
            volumes = gamecontroller.GetVolumes();
            gamecontroller.StopMainAudio();
        }
        else
        {
            MusicManager.Instance.StopImmediatelly();
        }

        AnalyticsEvent.AdStart(true, null, placement);
        IronSource.Agent.showRewardedVideo(placement);
    }

    private void RewardedVideoAdStarted()
    {
        Debug.Log("Add Started");
    }

    private void RewardedVideoAdEnded()
    {
        Debug.Log("Add Ended");
    }

    private void RewardedVideoAdClosed()
    {
        Debug.Log("Add Closed");
    }

    private void RewardedVideoAvailabilityChangedEvent(bool available)
    {
        Debug.Log(available ? "Add Available" : "Add Unavailable");
    }

    /// <summary>
    /// Called by the SDK when the user earns the reward. The common bookkeeping runs first for
    /// every placement, then the switch grants by placement name.
    /// </summary>
    private void RewardedVideoAdRewardedEvent(IronSourcePlacement placement)
    {
        Debug.Log("Add reward for placement: " + placement);
        UpdateRewardedCount();
        // Restarts the interstitial level and minute counters from 0.
        InterstitialsManager.Instance.LevelsFromLastInterstitial = 0;
        InterstitialsManager.Instance.MinutesFromLastInterstitial = 0;
        UserManager.Instance.IncreaseCounter("cntr_ads", false);
        AchievementsManager.Instance.CheckAdvAchievment();
        AnalyticsEvent.AdComplete(true, null, placement.getPlacementName());
        FacebookAnalyticsManager.LogRewardedAdShown(placement.getPlacementName());


        // Unknown names, including any new placement, fall into default and give the free-coin
        // amount.
        switch (placement.getPlacementName())
        {
            case "SpecialOffer":
                int coins = RemoteSettingsManager.Instance.GetInt("SpecialRewardedVideoCoins");
                AnalyticsEvent.ItemAcquired(AcquisitionType.Soft, "video", coins, "coins");
                FacebookAnalyticsManager.LogItemAquired("coins", "video", coins);
                CoinsManager.Instance.AddCoins(coins);
                break;

            case "GetLife":
                AnalyticsEvent.ItemAcquired(AcquisitionType.Soft, "video", 1, "lives");
                FacebookAnalyticsManager.LogItemAquired("lives", "video", 1);
                livesManager.Instance.AddLives(1);
                break;

            case "Tokens":
                AnalyticsEvent.ItemAcquired(AcquisitionType.Soft, "video", 2, "tokens");
                FacebookAnalyticsManager.LogItemAquired("tickets", "video", 2);
                TockensManager.Instance.AddTockens(2);
                TockensManager.Instance.LastRewardedTokensDate = DateTime.Now;
                break;

            // Only analytics and the achievement check run here; this branch adds no resource
            // itself.
            case "ExtendLevel":
                AnalyticsEvent.ItemAcquired(AcquisitionType.Soft, "video", RemoteSettingsManager.Instance.GetInt("LOMovesNumberAd"), "moves");
                FacebookAnalyticsManager.LogItemAquired("moves", "video", RemoteSettingsManager.Instance.GetInt("LOMovesNumberAd"));
                AchievementsManager.Instance.CheckResourectedAchievment();
                break;

            // The only branch that advances the free-coin daily counter read by IsFCAvailable.
            default:
                UpdateFreeCoinsCount();
                int FCcoins = RemoteSettingsManager.Instance.GetInt("RewardedVideoCoins");
                AnalyticsEvent.ItemAcquired(AcquisitionType.Soft, "video", FCcoins, "coins");
                FacebookAnalyticsManager.LogItemAquired("coins", "video", FCcoins);
                CoinsManager.Instance.AddCoins(FCcoins);
                break;
        }

        // Audio is brought back only here and matches the branch taken in PlayRewardedAd; the
        // started, ended and closed handlers just log.
        if (gamecontroller != null)
        {
            gamecontroller.SetVolumes(volumes);
        }
        else
        {
            MusicManager.Instance.StartImediatelly();
        }

        // The listener runs last, after coins, lives or tokens have already been added.
        if (listener != null)
        {
            listener.onAdFinished();
        }
    }

    /// <summary>
    /// Проверяем, можно ли показать rewarded video
    /// для этого смотрим есть ли вообще видео
    /// если есть, сравниваем выдачу за день и сверяем с рекомендованной
    /// смотрим последний раз выдачи награды и смотрим насколько давно это было.
    /// </summary>
    public bool IsAvailable()
    {
        bool available = IronSource.Agent.isRewardedVideoAvailable();
        DateTime lastRewardedDate = new DateTime(Convert.ToInt64(PlayerPrefs.GetString("RewardedDate", "0")));
        DateTime nowDate = DateTime.Now;

        // Side effect: the first call on a new day zeroes the stored counter, so the count read
        // next starts fresh.
        if (!nowDate.Date.Equals(lastRewardedDate.Date))
        {
            PlayerPrefs.SetInt("rewardedCntr", 0);
        }

        int currentCount = PlayerPrefs.GetInt("rewardedCntr", 0);
        int maxCount = RemoteSettingsManager.Instance.GetInt("RewardedMaximumDailyCount");
        int interval = RemoteSettingsManager.Instance.GetInt("RewardedMinimumIntervalMinutes");

        // With no stored date, this is the minutes since DateTime.MinValue, far above any
        // interval. Example: cap 5, interval 10, count 3 and last reward 8 minutes ago gives false
        // until 2 more minutes pass.
        double minutes = nowDate.Subtract(lastRewardedDate).TotalMinutes;

        if (available && currentCount < maxCount && minutes >= interval)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Проверяет не вышел ли лимит выдачи наград
    /// </summary>
    public bool IsFCAvailable
    {
        get
        {
            DateTime lastRewardedDate = new DateTime(Convert.ToInt64(PlayerPrefs.GetString("RewardedDate", "0")));
            DateTime nowDate = DateTime.Now;
            double timeFromLastReward = nowDate.Subtract(lastRewardedDate).TotalMinutes;

        // Free-coin ads have their own daily cap on top of the overall one. Both counters are
        // zeroed here when their stored day is not today.
        DateTime lastFCrewardedDate  = new DateTime(Convert.ToInt64(PlayerPrefs.GetString("FCRewardedDate", "0")));
            double timeFromLastFCReward = nowDate.Subtract(lastFCrewardedDate).TotalMinutes;
        if (!nowDate.Date.Equals(lastFCrewardedDate.Date))
        {
            PlayerPrefs.SetInt("FCrewardedCntr", 0);
        }
        if (!nowDate.Date.Equals(lastRewardedDate.Date))
        {
            PlayerPrefs.SetInt("rewardedCntr", 0);
        }

            bool available = IronSource.Agent.isRewardedVideoAvailable();
            int currentCount = PlayerPrefs.GetInt("FCrewardedCntr", 0);
            int maxCount = RemoteSettingsManager.Instance.GetInt("RewardedMaximumDailyFreeCoinsCount");
            int currentAdCount = PlayerPrefs.GetInt("rewardedCntr", 0);
        int maxAdCount = RemoteSettingsManager.Instance.GetInt("RewardedMaximumDailyCount");

        int interval = RemoteSettingsManager.Instance.GetInt("RewardedMinimumIntervalMinutes");
            // The interval is measured from the last reward of any placement. Both the free-coin
            // count and the overall count must be under their caps.
            return (available && currentCount < maxCount && currentAdCount < maxAdCount && timeFromLastReward >= interval);

        }
    }

    /// <summary>
    /// Setting this replaces any previous listener; null means no callback after a reward.
    /// </summary>
    public IRewardedVideoManagerListener Listener { get => listener; set => listener = value; }
}
