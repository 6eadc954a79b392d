/*
 * Tracks the player's token balance and spent total in PlayerPrefs, along with deltas that
 * accumulate local changes. AddTockens and RemoveTockens adjust the balance and the deltas, ask
 * the pending queue to send, and notify registered listeners. UpdateFromServerState overwrites the
 * values and zeroes the matching deltas. The manager also stores the time of the last video token
 * reward, which CanGetRewardedToken checks together with the rewarded video gate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TockensManager
{
    static TockensManager m_instance;
    List<iTockensManagerListener> delegates;
    DateTime lastRewardedTokensDate;


    TockensManager()
	{
        delegates = new List<iTockensManagerListener>();
        int min = PlayerPrefs.GetInt("lastRewardedTokensDate", 0);
        // The date is stored as whole minutes so it fits in an int. 0 means year 1, so tokens are
        // available at once.
        lastRewardedTokensDate = new DateTime(min * TimeSpan.TicksPerMinute);
    }


    public DateTime LastRewardedTokensDate { get {return lastRewardedTokensDate; }
        set
        { lastRewardedTokensDate = value;
            // Only whole minutes are saved; the in-memory value keeps full precision until the
            // next launch reloads it.
            long min = lastRewardedTokensDate.Ticks / TimeSpan.TicksPerMinute;
            PlayerPrefs.SetInt("lastRewardedTokensDate", (int) min);
        }
    } 

    public bool CanGetRewardedToken()
    {
        // Requires strictly more than 24 hours since the last token reward and also passing the
        // general rewarded video gate, which can reset that day's ad count as a side effect.
        if(DateTime.Now.Subtract(lastRewardedTokensDate).TotalHours >24 && RewardedVideoManager.Instance.IsAvailable())
        {
            return true;
        }
        return false;
    }

    public static TockensManager Instance 
	{ 
	get
        {
            if(m_instance == null)
            {
                m_instance = new TockensManager();
            }
            return m_instance;
        }
    }

	public int CurrentTockens {
		get{ return PlayerPrefs.GetInt("tockens", 0);
        }
    }

	public int Delta {
		get
        {
            return PlayerPrefs.GetInt("deltaTockens", 0);
        }
    }

	public int SpentTockens {
		get{ return PlayerPrefs.GetInt("spenttockens", 0);
        }
    }

	public int SpentDelta {
		get
        {
            return PlayerPrefs.GetInt("spentdeltaTockens", 0);
        }
    }

    public void UpdateSpentDelta(int n)
    {
        int delta = SpentDelta;
        delta += n;
        PlayerPrefs.SetInt("spentdeltaTockens", delta);
    }

    public void UpdateDelta(int n)
    {
        int delta = Delta;
        delta += n;
        PlayerPrefs.SetInt("deltaTockens", delta);
    }

    public void UpdateCurrentSpentTockens(int n)
    {
        PlayerPrefs.SetInt("spenttockens", n);
    }

    public void UpdateCurrentTockens(int n)
    {
        PlayerPrefs.SetInt("tockens", n);
    }

    public void AddTockens(int n)
    {
        int current = CurrentTockens;
        current += n;
        UpdateDelta(n);
        UpdateCurrentTockens(current);
        PendingsManager.Instance.SendPendings(string.Empty);
        InformUI();
    }

    /// <summary>
    /// Example: with a balance of 5 and 1 spent, removing 2 gives a balance of 3, a spent total of
    /// 3, a delta of -2 and a spent delta of +2.
    /// </summary>
    public void RemoveTockens(int n)
    {
        int spent = SpentTockens;
        spent += n;
        int current = CurrentTockens;
        current -= n;
        UpdateDelta(-n);
        UpdateSpentDelta(n);

        UpdateCurrentTockens(current);
        UpdateCurrentSpentTockens(spent);
        PendingsManager.Instance.SendPendings(string.Empty);

        InformUI();
    }

    /// <summary>
    /// Each field is handled on its own; a missing field keeps the local value and its delta.
    /// </summary>
    public void UpdateFromServerState(JSONObject state)
    {
        if (state.HasField("tockens"))
        {
            UpdateCurrentTockens((int)state["tockens"].i);
            ResetDelta();
        }
        if (state.HasField("spenttockens"))
        {
            UpdateCurrentSpentTockens((int)state["spenttockens"].i);
            ResetSpentDelta();
        }
    }

    /// <summary>
    /// Listeners are called in the order they were added; RemoveListener drops only the first
    /// matching entry.
    /// </summary>
    void InformUI()
    {
        foreach (iTockensManagerListener listener in delegates)
        {
            listener.onTockensChanged();
        }
    }

    public void AddListener(iTockensManagerListener listener)
    {
        delegates.Add(listener);
    }

    public void RemoveListener(iTockensManagerListener listener)
    {
        delegates.Remove(listener);
    }

    void ResetDelta()
    {
        PlayerPrefs.SetInt("deltaTockens", 0);

    }

    void ResetSpentDelta()
    {
        PlayerPrefs.SetInt("spentdeltaTockens", 0);
    }

    public void Clear()
    {
        UpdateCurrentTockens(0);
        UpdateCurrentSpentTockens(0);
        ResetDelta();
        ResetSpentDelta();
    }

    /// <summary>
    /// Zeroes only the deltas and keeps the balance and the spent total.
    /// </summary>
    public void ResetPendings()
    {
        ResetDelta();
        ResetSpentDelta();
    }
}
