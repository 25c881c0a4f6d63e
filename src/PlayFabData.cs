/*
 * Copies a profile into a serializable object whose JSON is what ToJson returns; the ads setting
 * comes from the save rather than from the profile.
 */
using System;
using System.Reflection;
using UnityEngine;

//The player's profile and stats as saved under the PlayFab key "Data"; the names are UserData's
[Serializable]
public class PlayFabData
{
    public string name;
    public int level, currentexp, normalizedlevel, coin, flag;
    public int totalgames, wongames, losegames, winstreak, currentWinStreak;
    public int totalshots, goals, sidegoals, cornergoals, goalstreak, currentGoalStreak;
    public int cup0, cup1, cup2;
    public int adsOff;

    public PlayFabData()
    {
    }

    public PlayFabData(UserData user)
    {
        // Copies by reflection, matching each public field here with the UserData field of the
        // same name, so every field except adsOff needs a public UserData field with that name and
        // type.
        foreach (FieldInfo field in typeof(PlayFabData).GetFields())
        {
            if (field.Name != "adsOff")
            {
                field.SetValue(this, typeof(UserData).GetField(field.Name).GetValue(user));
            }
        }

        adsOff = DataSaveManager.AdsOff ? 1 : 0;
    }

    public string ToJson()
    {
        return JsonUtility.ToJson(this);
    }
}
