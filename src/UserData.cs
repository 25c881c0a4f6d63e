/*
 * Holds a player's profile as public fields that JsonUtility writes and reads. It is used for the
 * PlayerPrefs copy under "LocalUser" and to convert a PlayFabData through JSON. Copy moves every
 * public field by reflection, so a field added to the class is copied too. CompareProgress puts
 * the current id back after loading the saved copy, and LoadUserFromLocal does the same unless the
 * id is 0. Each level needs 100 × level experience, and the statistics getters derive ties, plain
 * goals and percentages from the raw counts.
 */
using System;
using System.Reflection;
using UnityEngine;

// One player's online profile: level and experience, coins, flag and match statistics, saved as JSON.
[Serializable]
public class UserData
{
    public int id;
    public string name = "";
    public int level = 1;
    public int currentexp;
    public int normalizedlevel = 1;
    public int coin = 500;
    public int flag;
    public int totalgames;
    public int wongames;
    public int losegames;
    public int winstreak;
    public int currentWinStreak;
    public int totalshots;
    public int goals;
    public int sidegoals;
    public int cornergoals;
    public int goalstreak;
    public int currentGoalStreak;
    public int cup0;
    public int cup1;
    public int cup2;

    public UserData()
    {
    }

    public UserData(UserData copy)
    {
        Copy(copy);
    }

    public UserData(string dbId)
    {
        // " 42 " gives id 42. Text that does not parse leaves id 0.
        int.TryParse(dbId.Trim(), out id);
    }

    // The cloud copy carries the same stat names.
    public UserData(PlayFabData data)
    {
        // Copy then overwrites every field here, id included, with the parsed result.
        Copy(JsonUtility.FromJson<UserData>(JsonUtility.ToJson(data)));
    }

    void Copy(UserData from)
    {
        foreach (FieldInfo f in typeof(UserData).GetFields())
            f.SetValue(this, f.GetValue(from));
    }

    public string GetName() { return name; }
    public int GetDBIndex() { return id; }
    public int GetLevel() { return level; }
    public int GetCurrentExp() { return currentexp; }
    public int GetCoin() { return coin; }
    public int GetFlag() { return flag; }
    public int GetNormalizedLevel() { return normalizedlevel; }
    public int GetTotalShots() { return totalshots; }
    public int GetTotalGames() { return totalgames; }
    public int GetWonGames() { return wongames; }
    public int GetLoseGames() { return losegames; }
    /// <summary>
    /// Ties are what is left of the total: 10 games with 6 won and 3 lost give 1, floored at 0.
    /// </summary>
    public int GetTiedGames() { return Math.Max(0, totalgames - wongames - losegames); }
    public int GetNormalGoals() { return Math.Max(0, goals - sidegoals - cornergoals); }
    public float GetWinPercentage() { return Percent(wongames, totalgames); }
    public float GetLosePercentage() { return Percent(losegames, totalgames); }
    public float GetTiedPercentage() { return Percent(GetTiedGames(), totalgames); }
    public float GetGoalsPercent() { return Percent(goals, totalshots); }

    public int GetWinsCup(int cup)
    {
        // Any cup index other than 0 or 1 returns cup2.
        return cup == 0 ? cup0 : cup == 1 ? cup1 : cup2;
    }

    public float GetLevelProgress()
    {
        // At level 3, which needs 300, 150 experience gives 0.5.
        return (float)currentexp / NextLevelExp();
    }

    int NextLevelExp()
    {
        return 100 * level;
    }

    static float Percent(int part, int total)
    {
        // A zero total gives 0 instead of dividing by zero; 3 goals in 12 shots give 25.
        return total == 0 ? 0f : part * 100f / total;
    }

    public void AddExp(int exp)
    {
        currentexp += exp;
        // One gain can raise several levels. Level 1 with 350 experience goes to level 2 with 250
        // left, then to level 3 with 50, which is short of the 300 needed.
        while (currentexp >= NextLevelExp())
        {
            currentexp -= NextLevelExp();
            level++;
        }
    }

    // Brings a profile from the old level scale onto this one, keeping its experience, and tells the database.
    public void NormalizeLevel()
    {
        // Flooring at 1 comes first, because at level 0 NextLevelExp is 0 and the AddExp loop
        // would never end. AddExp(0) then spreads the existing experience over this scale without
        // adding any.
        level = Math.Max(1, level);
        AddExp(0);
        normalizedlevel = level;
        SaveDataToLocal();
        DataBaseManager.Instance.UpdateNormalizeLevel(id, level, currentexp, flag);
    }

    // Keeps the progress saved on this device when it is ahead of the server's copy, and answers whether it was.
    public bool CompareProgress()
    {
        UserData local = Local();
        // The local copy counts as ahead with more games, a higher level, or the same level with
        // more experience. For example, 12 local games against 10 win even at a lower level.
        if (local != null && (local.totalgames > totalgames || local.level > level || local.level == level && local.currentexp > currentexp))
        {
            int dbId = id;
            Copy(local);
            // The id is restored so the saved copy does not replace the database id.
            id = dbId;
            return true;
        }
        return false;
    }

    public void SaveDataToLocal()
    {
        PlayerPrefs.SetString("LocalUser", JsonUtility.ToJson(this));
        PlayerPrefs.Save();
    }

    public void LoadUserFromLocal()
    {
        UserData local = Local();
        if (local == null)
            return;
        int dbId = id;
        Copy(local);
        // The current id is kept unless it is 0, in which case the saved one stays.
        if (dbId != 0)
            id = dbId;
    }

    static UserData Local()
    {
        string json = PlayerPrefs.GetString("LocalUser", "");
        // With no saved profile this returns null, and callers keep their current values.
        return json == "" ? null : JsonUtility.FromJson<UserData>(json);
    }
}
