/*
 * Keeps each level's best score and star count in memory, keyed by level index, and mirrors them
 * to scores.json in the app's persistent data folder. The singleton loads the file on first
 * access. CheckScore and UpdateScoresFromRemote change the dictionary and rewrite the file;
 * CheckScore also queues the result for sending and builds a message comparing the score with
 * friends' scores. The remaining methods derive unlock state, world completion and star totals
 * from the same dictionary and from the highest level index seen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// One level's saved result; its JSON form has the integer fields mybest and mystars.
/// </summary>
public class LevelRecord
{
    public int mybest;
    public int mystars;

    public LevelRecord()
    {
        mybest = mystars = 0;
    }

    public LevelRecord(JSONObject json)
    {
        mybest = (int)json ["mybest"].i;
        mystars = (int)json ["mystars"].i;
    }

    public JSONObject toJSON()
    {
        JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
        json.AddField("mybest", mybest);
        json.AddField("mystars", mystars);
        return json;
    }
}

class ScoreManager
{
    static ScoreManager m_instance;

    Dictionary<int, LevelRecord> scores;
    /// <summary>
    /// Largest level key present in scores, or -1 when there is none; isWorldComplete relies on it
    /// instead of checking each level.
    /// </summary>
    int highestCompletedLevelIndex;

    ScoreManager()
    {
        scores = new Dictionary<int, LevelRecord>();
        ReadLocalScore();
    }

    public int HighestCompletedLevelIndex { get { return highestCompletedLevelIndex; } }

    public static ScoreManager Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new ScoreManager();
            }
            return m_instance;
        }
    }

    /// <summary>
    /// A missing file leaves no records and an index of -1. Each key must parse as an integer, or
    /// Convert.ToInt32 throws.
    /// </summary>
    void ReadLocalScore()
    {
        highestCompletedLevelIndex = -1;
        scores.Clear();
        string filename = Path.Combine(Application.persistentDataPath, "scores.json");
        if (File.Exists(filename))
        {
            string filestr = File.ReadAllText(filename);
            JSONObject json = new JSONObject(filestr);
            
            foreach (string key in json.keys)
            {
                JSONObject js = json[key];
                int level = Convert.ToInt32(key);
                scores.Add(level, new LevelRecord(js));
                if (level > highestCompletedLevelIndex)
                    highestCompletedLevelIndex = level;
            }
        }
    }

    void WriteLocalScore()
    {
        string filename = Path.Combine(Application.persistentDataPath, "scores.json");
        JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
        foreach (int level in scores.Keys)
        {
            json.AddField(level.ToString(), scores[level].toJSON());
        }
        File.WriteAllText(filename, json.ToString());
    }

    /// <summary>
    /// Returns a localized message, or an empty string when none applies. Records are only ever
    /// raised: a worse score keeps the old best and stars, but the attempt is still saved and
    /// queued.
    /// </summary>
    public string CheckScore(int score, int levelindex, LevelMetrics lm)
    {
        string notification = string.Empty;
        bool firstScoreAtLevel = false;
        LevelRecord level = LevelScoreInfo(levelindex);
        if (level == null)
        {
            firstScoreAtLevel = true;
            level = new LevelRecord();
            scores.Add(levelindex, level);
            // Reaching the current world's last level for the first time starts the discount
            // offer.
            if (levelindex == WorldsManager.Instance.CurrentWorld.lastLevel)
            {
                DragonDiscountManager.Instance.StartOffer();
            }
        }
        int oldMyBest = level.mybest;
        int newStars = StarsForScore(score, lm);
        if (newStars > level.mystars)
            level.mystars = newStars;
        if (score > level.mybest)
            level.mybest = score;
        if (levelindex > highestCompletedLevelIndex)
        {
            highestCompletedLevelIndex = levelindex;
        }
        WriteLocalScore();
        PendingsManager.Instance.AddPendingLevel(levelindex, score, newStars, true, lm.toJSON());
        PendingsManager.Instance.SendPendings(string.Empty);
        
        List<Friend> frnds = FriendsManager.Instance.FriendsScoresAtLevel(levelindex, false);
        bool beatAFriend = true;
        if (frnds.Count > 0)
        {
            // The last friend in the list is treated as holding the top score.
            FriendScore bestFriend = frnds[frnds.Count - 1].scores[levelindex];
            if (score > bestFriend.score)
            {
                notification = LocalizationManager.GetString("firstplace");
            }
            else
            {
                // Walks from the end of the list and picks the first friend who was above the old
                // best but is now below the new score. Example: friend scores 50, 80 and 120, an
                // old best of 60 and a score of 90 give the message for the friend at 80.
                for (int i = frnds.Count - 1; i >= 0; i--)
                {
                    FriendScore s = frnds[i].scores[levelindex];
                    if (score > s.score && oldMyBest < s.score)
                    {
                        notification = LocalizationManager.GetString("justbeaten").Replace("#", frnds[i].firstname);
                        break;
                    }
                }
                if (notification.Length == 0)
                {
                    beatAFriend = false;
                    // When nobody was newly passed, this names the first friend from the start of
                    // the list who is still above the score, with the gap. A score of 70 against
                    // the same list gives a gap of 10 to the friend at 80.
                    for (int i = 0; i < frnds.Count; i++)
                    {
                        FriendScore s = frnds[i].scores[levelindex];
                        if (score < s.score)
                        {
                            notification = LocalizationManager.GetString("closetobeat").Replace("#", (s.score - score).ToString()).Replace("%", frnds[i].firstname);
                            break;
                        }
                    }
                }
            }
        }
        // A personal best replaces the close-to-beat message but never first place or a
        // just-beaten message. The first record at a level never counts as a personal best.
        if (frnds.Count == 0 || !beatAFriend)
        {
            if (score > oldMyBest && !firstScoreAtLevel)
            {
                notification = LocalizationManager.GetString("personalbest");
            }
        }
        return notification;
    }

    /// <summary>
    /// Replaces all local records with the server list. Entries with zero stars are dropped, and a
    /// repeated levelid makes Add throw. Writing the file and then reading it back recomputes
    /// highestCompletedLevelIndex.
    /// </summary>
    public void UpdateScoresFromRemote(JSONObject s)
    {
        List<JSONObject> list = s.list;
        scores.Clear();
        foreach (JSONObject lev in list)
        {
            LevelRecord rec = new LevelRecord();
            lev.GetField(ref rec.mybest, "bestscore");
            lev.GetField(ref rec.mystars, "stars");
            int level = 0;
            lev.GetField(ref level, "levelid");

            if (rec.mystars > 0)
            {
                scores.Add(level, rec);
            }
        }
        WriteLocalScore();
        ReadLocalScore();
    }

    public void Clear()
    {
        scores.Clear();
        highestCompletedLevelIndex = -1;
        WriteLocalScore();
    }

    /// <summary>
    /// A level is open if it is level 0, has a record, or directly follows a level that has one.
    /// Example: records for levels 0 to 4 open levels 0 to 5.
    /// </summary>
    public bool isLevelUnlocked(int index)
    {
        if (index == 0)
            return true;
        if (scores.ContainsKey(index))
            return true;
        if (scores.ContainsKey(index - 1))
            return true;
        return false;
    }

    /// <summary>
    /// Compares against the highest index only, so a record at a later level makes earlier worlds
    /// count as complete even when they have gaps.
    /// </summary>
    public bool isWorldComplete(world w)
    {
        return HighestCompletedLevelIndex >= w.lastLevel;
    }

    public bool hasVisitedWorld(world w)
    {
        for (int levelindex = w.firstLevel; levelindex <= w.lastLevel; levelindex++)
        {
            if (isLevelUnlocked(levelindex))
                return true;
        }
        return false;
    }

    public bool hasVisitedAllWorlds()
    {
        foreach (world w in WorldsManager.Instance.Worlds)
        {
            if (!hasVisitedWorld(w))
                return false;
        }
        return true;
    }

    public bool isGameComplete()
    {
        foreach (world w in WorldsManager.Instance.Worlds)
        {
            if (!isWorldComplete(w))
                return false;
        }
        return true;
    }

    public int TotalStars()
    {
        int total = 0;
        int nLevels = WorldsManager.Instance.NLevels;
        for (int levelIndex = 0; levelIndex < nLevels; levelIndex++)
        {
            total += StarsForLevel(levelIndex);
        }
        return total;
    }

    public int StarsForWorld(world w)
    {
        int totalStars = 0;
        for (int levelIndex = w.firstLevel; levelIndex <= w.lastLevel; levelIndex++)
        {
            totalStars += StarsForLevel(levelIndex);
        }
        return totalStars;
    }

    public int StarsForLevel(int levelIndex)
    {
        LevelRecord ls = LevelScoreInfo(levelIndex);
        return ls != null ? ls.mystars : 0;
    }

    /// <summary>
    /// Thresholds come from GameManager's current level info, and li.stars is read as three
    /// ascending limits. Example: with limits 100, 200 and 300, a score of 150 gives 1 star and 300
    /// or more gives 3. A score of 0 always gives 0.
    /// </summary>
    public int StarsForScore(int score, LevelMetrics lm)
    {
        if (score == 0)
            return 0;
        LevelInfo li = GameManager.Instance.CurrentLevelInfo;
        
        for (int i = 0; i < 3; i++)
        {
            if (score < li.stars[i])
                return i;           
        }
        return 3;
    }

    public LevelRecord LevelScoreInfo(int level)
    {
        return scores.ContainsKey(level) ? scores[level] : null;
    }

    public int ScoreForLevel(int level)
    {
        LevelRecord ls = LevelScoreInfo(level);
        return ls != null ? ls.mybest : 0;
    }
    
    /// <summary>
    /// Returns the first level in the world that is still locked, or the world's last level when
    /// all are open. Example: a world spanning levels 10 to 19 with records up to 13 returns 15.
    /// </summary>
    public int LastUnlockedLevelIndexForWorld(world w)
    {
        for (int i = w.firstLevel; i <= w.lastLevel; i++)
        {
            if (!isLevelUnlocked(i))
                return i;
        }
        return w.lastLevel;
    }
}
