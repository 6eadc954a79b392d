/*
 * Tracks a fixed list of achievements loaded from a JSON resource, decides when each is complete
 * from player counters, and keeps the state in PlayerPrefs. Each achievment record is matched by
 * its array position to the A_* index constants. The manager keeps full accomplished and rewarded
 * id lists, plus delta lists that collect ids until ResetPendings clears them. The check methods
 * read a counter from UserManager and pass it through Check against each tier's tot, which flags
 * completions through AchievmentAccomplished. Server data can replace the full lists, after which
 * the per-record flags are resynced from the lists.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class achievment
{
    public int index;
    public string name;
    public string desc;
    public string rtype;
    public string icon;
    /// <summary>
    /// Threshold that Check compares a counter against; progress is raised to this value on
    /// completion.
    /// </summary>
    public int tot;
    /// <summary>
    /// Reward amount credited by GiveReward; a value above 1 also makes rewardName use the plural
    /// key.
    /// </summary>
    public int rnum;
    public bool accomplished;
    public bool rewarded;
    public int progress;

    public string rewardName
    {
        get
        {
            var s = string.Empty;
            // Picks a localization key from the reward type, with "token" shown under the key
            // "ticket"; a type matching no case leaves the key unset.
            switch (rtype)
            {
                case "coin":
                    s = "coin";
                    break;
                case "token":
                    s = "ticket";
                    break;
                case "DP0":
                    s = "Bombsplash";
                    break;
                case "DP1":
                    s = "Xploder";
                    break;
                case "DP2":
                    s = "DragonDiamond";
                    break;
                case "DP3":
                    s = "Dynaline";
                    break;
                case "DP4":
                    s = "Pickaboom";
                    break;
            }
            // Pluralises the key, so rtype "DP1" with rnum 3 looks up "Xploders" and builds the
            // localized form of "Reward: 3 Xploders!".
            if (rnum > 1)
            {
                s = s + "s";
            }
            
            return LocalizationManager.GetString("Reward") + ": " + rnum.ToString() + " " + LocalizationManager.GetString(s) + "!";
        }
    }

    public int RewardIndex
    {
        get
        {
            switch (rtype)
            {
                case "coin":
                    return 0;
                case "token":
                    return 1;
                case "DP0":
                    return 2;
                case "DP1":
                    return 3;
                case "DP2":
                    return 4;
                case "DP3":
                    return 5;
                case "DP4":
                    return 6;

            }
            // Unrecognized reward types fall back to 0, the same index as coin.
            return 0;
        }
    }

    public void GiveReward()
    {
        // The reward is recorded, and saved by AchievmentRewarded, before the currency is
        // credited; each DPn type grants dragon power index n.
        AchievementsManager.Instance.AchievmentRewarded(index);
        switch (rtype)
        {
            case "coin":
                CoinsManager.Instance.AddCoins(rnum);
                break;
            case "token":
                TockensManager.Instance.AddTockens(rnum);
                break;
            case "DP0":
                DragonPowersManager.Instance.AddPower(0, rnum);
                break;
            case "DP1":
                DragonPowersManager.Instance.AddPower(1, rnum);
                break;
            case "DP2":
                DragonPowersManager.Instance.AddPower(2, rnum);
                break;
            case "DP3":
                DragonPowersManager.Instance.AddPower(3, rnum);
                break;
            case "DP4":
                DragonPowersManager.Instance.AddPower(4, rnum);
                break;
        }
    }
}

public class AchievementsManager
{
    /// <summary>
    /// Filled from the resource in the constructor; each entry's index equals its position here.
    /// </summary>
    private achievment[] achievments;
    /// <summary>
    /// Full set of accomplished ids, persisted under the key of the same name.
    /// </summary>
    List<int> accomplishedAchivements;
    /// <summary>
    /// Ids accomplished since the last ResetPendings; added alongside the full list and never
    /// removed individually.
    /// </summary>
    List<int> deltaAccomplishedAchivements;
    List<int> rewardedAchivements;
    /// <summary>
    /// Ids rewarded since the last ResetPendings, kept like the accomplished delta list.
    /// </summary>
    List<int> deltaRewardedAchivements;

    public List<int> AccomplishedAchivements {get {return accomplishedAchivements;}}
    public List<int> RewardedAchivements {get {return rewardedAchivements;} }
    public achievment[] Achievments { get { return achievments;}}

    private static AchievementsManager m_Instance;

    public static AchievementsManager Instance
    {
        get
        {
            // Created on first access, so the first caller pays for the resource load and the
            // preference reads.
            if (m_Instance == null)
            {
                m_Instance = new AchievementsManager();
            }
            return m_Instance;
        }
    }

    public AchievementsManager()
    {
        TextAsset manifestAchievments = Resources.Load("achievmentList") as TextAsset;
        // The resource must parse as an array whose order matches the A_* constants, because every
        // lookup indexes by position.
        achievments = JsonHelper.FromJson<achievment>(manifestAchievments.text);
        for(int i=0; i < achievments.Length; i++)
        {
            achievments[i].index = i;
        }

        // A key that has never been saved yields an empty list.
        accomplishedAchivements = StateFromPreferences("accomplishedAchivements");
        deltaAccomplishedAchivements = StateFromPreferences("deltaAccomplishedAchivements");
        rewardedAchivements = StateFromPreferences("rewardedAchivements");
        deltaRewardedAchivements = StateFromPreferences("deltaRewardedAchivements");

        // Syncs flags from the loaded lists, then re-runs the counter-based checks, which may
        // complete tiers and save at once.
        InformAchievementsListForState();
    }

    #region state

    void SaveToPreferences()
    {
        ToPreferences(accomplishedAchivements, "accomplishedAchivements");
        ToPreferences(rewardedAchivements, "rewardedAchivements");
        ToPreferences(deltaAccomplishedAchivements, "deltaAccomplishedAchivements");
        ToPreferences(deltaRewardedAchivements, "deltaRewardedAchivements");

        // Saves UserManager counters in the same step, so they are written along with the
        // achievement lists.
        UserManager.Instance.SaveCounters();
    }

    List<int> StateFromPreferences(string key)
    {
        var ret = new List<int>();

        // A missing key falls back to an empty JSON array, giving an empty list.
        var jsonString = PlayerPrefs.GetString(key, "[]");
        var json = new JSONObject(jsonString);
        var infos = json.list;
        foreach (JSONObject info in infos)
        {
            // Each array element is read as its integer value and narrowed to int.
            ret.Add((int)info.i);
        }
        return ret;
    }

    void ToPreferences(List<int> l, string key)
    {
        var jsonData = ToJson(l);
        var jsons = jsonData.ToString();
        PlayerPrefs.SetString(key, jsons);
    }

    public JSONObject ToJson(List<int> l)
    {
        var list = new JSONObject(JSONObject.Type.ARRAY);
        foreach (var i in l)
        {
            list.Add(i);
        }
        return list;
    }

    #endregion

    #region reseting

    /// <summary>
    /// Empties both full lists in memory and in storage, then the delta lists through
    /// ResetPendings.
    /// </summary>
    public void Clear()
    {
        accomplishedAchivements.Clear();
        rewardedAchivements.Clear();

        ToPreferences(accomplishedAchivements, "accomplishedAchivements");
        ToPreferences(rewardedAchivements, "rewardedAchivements");

        ResetPendings();
    }

    /// <summary>
    /// Clears only the delta lists; the full accomplished and rewarded sets are left in place.
    /// </summary>
    public void ResetPendings()
    {
        deltaAccomplishedAchivements.Clear();
        deltaRewardedAchivements.Clear();

        ToPreferences(deltaAccomplishedAchivements, "deltaAccomplishedAchivements");
        ToPreferences(deltaRewardedAchivements, "deltaRewardedAchivements");
    }

    #endregion

    #region server state

    public void UpdateFromServerState(JSONObject state)
    {
        // Each server list replaces the local one only if its field is present; the server field
        // names differ in spelling from the local preference keys.
        if (state.HasField("accomplishedAchievements")) {
            var serverList = state["accomplishedAchievements"];
            // Stores the server JSON as is, then re-reads it, so the in-memory list is parsed
            // exactly as it would be on the next launch.
            PlayerPrefs.SetString("accomplishedAchivements", serverList.ToString());

            accomplishedAchivements = StateFromPreferences("accomplishedAchivements");
        }

        if (state.HasField("rewardedAchievements"))
        {
            var serverList = state["rewardedAchievements"];
            PlayerPrefs.SetString("rewardedAchivements", serverList.ToString());

            rewardedAchivements = StateFromPreferences("rewardedAchivements");
        }

        // Server data leaves the delta lists untouched; the resync below may still add newly
        // completed ids to them.
        InformAchievementsListForState();
    }

    public List<int> DeltaAccomplishedAchivements
    {
        get
        {
            return deltaAccomplishedAchivements;
        }
    }

    public List<int> DeltaRewardedAchivements
    {
        get
        {
            return deltaRewardedAchivements;
        }
    }

    #endregion

    #region update current progess

    public void InformAchievementsListForState()
    {
        for(int i=0; i < achievments.Length; i++)
        {
            // Flags are rebuilt purely from list membership, so an id in the list marks that entry
            // whatever its counter says.
            achievments[i].accomplished = accomplishedAchivements.Contains(i);
            achievments[i].rewarded = rewardedAchivements.Contains(i);
        }

        // Only the level-end, wheel and ad groups run here; session, tile-free one-shot and
        // resurrection checks run from their own callers.
        CheckLevelEndAchievments();
        CheckWheelAchievment();
        CheckAdvAchievment();
    }

    public void CheckSessionAchievment()
    {
        var nses = UserManager.Instance.NSesions;
        // Relies on the three session tiers having consecutive indexes 0 to 2; with tots 5, 10 and
        // 20 and 7 sessions, tier 1 completes and tiers 2 and 3 get progress 7.
        for(var i=A_SESS_1; i <= A_SESS_3; i++)
        {
            Check(i, nses, false);
        }
        SaveToPreferences();
    }

    public void CheckDynaAchievment()
    {
        // A counter that was never recorded skips the whole group, leaving progress as it was.
        if (UserManager.Instance.Counters.HasField("cntr_dynamites"))
        {
            var n = 0;
            UserManager.Instance.Counters.GetField(ref n, "cntr_dynamites");
            for (var i = A_DYNA_1; i <= A_DYNA_3; i++)
            {
                // No save here; CheckLevelEndAchievments saves once after running this and the
                // other grouped checks.
                Check(i, n, false);
            }
        }
    }

    public void CheckGemAchievment()
    {
        if (UserManager.Instance.Counters.HasField("cntr_gems"))
        {

            var n = 0;
            UserManager.Instance.Counters.GetField(ref n, "cntr_gems");
            for (var i = A_GEM_1; i <= A_GEM_3; i++)
            {
                Check(i, n, false);
            }
        }
    }

    public void CheckColorizerAchievment()
    {
        if (UserManager.Instance.Counters.HasField("cntr_colorizers"))
        {

            var n = 0;
            UserManager.Instance.Counters.GetField(ref n, "cntr_colorizers");
            for (var i = A_COLORIZER_1; i <= A_COLORIZER_3; i++)
            {
                Check(i, n, false);
            }
        }
    }

    public void CheckTntAchievment()
    {
        if (UserManager.Instance.Counters.HasField("cntr_tnts"))
        {

            var n = 0;
            UserManager.Instance.Counters.GetField(ref n, "cntr_tnts");
            for (var i = A_TNT_1; i <= A_TNT_3; i++)
            {
                Check(i, n, false);
            }
        }
    }

    public void CheckDPAchievment()
    {
        if (UserManager.Instance.Counters.HasField("cntr_dp"))
        {

            var n = 0;
            UserManager.Instance.Counters.GetField(ref n, "cntr_dp");
            for (var i = A_DP_1; i <= A_DP_3; i++)
            {
                Check(i, n, false);
            }
        }
    }

    public void CheckWheelAchievment()
    {
        if (UserManager.Instance.Counters.HasField("cntr_wheel"))
        {

            var n = 0;
            UserManager.Instance.Counters.GetField(ref n, "cntr_wheel");
            for (var i = A_WHEEL_1; i <= A_WHEEL_3; i++)
            {
                Check(i, n, false);
            }
            // Saves on its own, unlike the checks grouped in CheckLevelEndAchievments.
            SaveToPreferences();
        }
    }

    public void CheckConnectAchievment()
    {
        if (UserManager.Instance.Counters.HasField("cntr_long_chain"))
        {
            var n = 0;
            UserManager.Instance.Counters.GetField(ref n, "cntr_long_chain");
            for (var i = A_CONNECT_1; i <= A_CONNECT_3; i++)
            {
                Check(i, n, false);
            }
        }
    }

    public void CheckAdvAchievment()
    {
        if (UserManager.Instance.Counters.HasField("cntr_ads"))
        {
            var n = 0;
            UserManager.Instance.Counters.GetField(ref n, "cntr_ads");
            for (var i = A_ADV1; i <= A_ADV3; i++)
            {
                Check(i, n, false);
            }
            // Saves on its own, like the wheel check.
            SaveToPreferences();
        }
    }

    public void CheckDevoutedAchievment()
    {
        var a = achievments[A_DEVOUTED];
        if (!a.accomplished)    // you can only do it once!!
        {
            // Completed on the first call with no counter; passing true also sends pending data to
            // the server right away.
            AchievmentAccomplished(A_DEVOUTED, true);
            SaveToPreferences();
        }
    }

    public void CheckPrecausiousAchievment()
    {
        var a = achievments[A_PRECAUSIOUS];
        if (!a.accomplished)
        {
            var n = 0;
            UserManager.Instance.Counters.GetField(ref n, "cntr_precausious");
            // Passes true, so reaching the threshold triggers an immediate send of pending data.
            Check(A_PRECAUSIOUS, n, true);
            SaveToPreferences();
        }
    }


    public void CheckTilesAchievment()
    {
        for(int i = 1; i <= 4; i++)
        {
            if (UserManager.Instance.Counters.HasField("cntr_tile_" + i.ToString()))
            {
                var n = 0;
                UserManager.Instance.Counters.GetField(ref n, "cntr_tile_" + i.ToString());
                // Counter cntr_tile_i maps to A_TILE1 + i - 1, so cntr_tile_3 drives index 32,
                // A_TILE3.
                Check(A_TILE1 + i - 1, n, false);
            }
        }
    }

    public void CheckResourectedAchievment()
    {
        var a = achievments[A_RESURECTED];
        if (!a.accomplished)
        {
            var n = 0;
            UserManager.Instance.Counters.GetField(ref n, "cntr_ressurect");
            Check(A_RESURECTED, n, true);
            SaveToPreferences();
        }
    }

    /// <summary>
    /// Runs the seven grouped checks and then writes everything with a single save.
    /// </summary>
    public void CheckLevelEndAchievments()
    {
        CheckColorizerAchievment();
        CheckConnectAchievment();
        CheckDPAchievment();
        CheckDynaAchievment();
        CheckGemAchievment();
        CheckTntAchievment();
        CheckTilesAchievment();
        SaveToPreferences();
    }

    /// <summary>
    /// Entries already accomplished are skipped, so their progress stays at tot and their id is not
    /// added again. With tot 50, a value of 50 completes the entry and 49 only sets progress to 49.
    /// </summary>
    void Check(int aid, int v, bool informServer)
    {
        var a = achievments[aid];
        if (!a.accomplished)
        {
            if (v >= a.tot)
            {
                AchievmentAccomplished(aid, informServer);
            }
            else
            {
                a.progress = v;
            }
        }
    }

    #endregion

    /// <summary>
    /// Adds the id without checking the flag; callers pass only unaccomplished ids, which keeps the
    /// lists free of repeats. No save happens here, so the caller persists the change.
    /// </summary>
    public void AchievmentAccomplished(int aid, bool informserver)
    {
        accomplishedAchivements.Add(aid);
        deltaAccomplishedAchivements.Add(aid);
        achievments[aid].accomplished = true;
        // Progress is pinned to tot so a completed entry shows a full count.
        achievments[aid].progress = achievments[aid].tot;

        if (informserver)
        {
            PendingsManager.Instance.SendPendings(string.Empty);
        }
    }

    public void AchievmentRewarded(int aid)
    {
        rewardedAchivements.Add(aid);
        deltaRewardedAchivements.Add(aid);
        achievments[aid].rewarded = true;
        // Saves immediately, unlike AchievmentAccomplished.
        SaveToPreferences();
    }

    #region indexes

    /// <summary>
    /// These values must match the entry order in the list resource, and each tier run must stay
    /// consecutive for the range loops above.
    /// </summary>
    public const int A_SESS_1 = 0;
    public const int A_SESS_2 = 1;
    public const int A_SESS_3 = 2;
    public const int A_DYNA_1 = 3;
    public const int A_DYNA_2 = 4;
    public const int A_DYNA_3 = 5;
    public const int A_GEM_1 = 6;
    public const int A_GEM_2 = 7;
    public const int A_GEM_3 = 8;
    public const int A_COLORIZER_1 = 9;
    public const int A_COLORIZER_2 = 10;
    public const int A_COLORIZER_3 = 11;
    public const int A_TNT_1 = 12;
    public const int A_TNT_2 = 13;
    public const int A_TNT_3 = 14;
    public const int A_DP_1 = 15;
    public const int A_DP_2 = 16;
    public const int A_DP_3 = 17;
    public const int A_WHEEL_1 = 18;
    public const int A_WHEEL_2 = 19;
    public const int A_WHEEL_3 = 20;
    public const int A_DEVOUTED = 21;
    public const int A_PRECAUSIOUS = 22;
    public const int A_RESURECTED = 23;
    public const int A_CONNECT_1 = 24;
    public const int A_CONNECT_2 = 25;
    public const int A_CONNECT_3 = 26;
    public const int A_ADV1 = 27;
    public const int A_ADV2 = 28;
    public const int A_ADV3 = 29;
    public const int A_TILE1 = 30;
    public const int A_TILE2 = 31;
    public const int A_TILE3 = 32;
    public const int A_TILE4 = 33;

    #endregion
}
