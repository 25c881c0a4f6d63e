using System;
using System.Collections.Generic;
using UnityEngine;

//The best score of every level played, as saved under the PlayFab key "Levels"
[Serializable]
public class PlayFabLevels
{
    public List<int> BestPerLevel;

    public PlayFabLevels()
    {
        BestPerLevel = new List<int>(DataSaveManager.BestPerLevel);
    }

    public string ToJson()
    {
        return JsonUtility.ToJson(this);
    }
}
