/*
 * Keeps the unlocked gear ids in three lists at fixed slots (0 uniforms, 1 boots, 2 balls) and
 * turns the whole object into JSON with JsonUtility. Each setter stores a copy of the given list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//The unlocked uniforms, boots and balls as saved under the PlayFab key "Gear"
[Serializable]
public class PlayFabGear
{
    [Serializable]
    public class GearList
    {
        public List<int> unlockedGear;
    }

    public GearList[] unlockedGear = { new GearList(), new GearList(), new GearList() }; /*uniforms, boots, balls*/

    public void SetUniforms(ref List<int> gear)
    {
        unlockedGear[0].unlockedGear = new List<int>(gear);
    }

    public void SetBoots(ref List<int> gear)
    {
        unlockedGear[1].unlockedGear = new List<int>(gear);
    }

    public void SetBalls(ref List<int> gear)
    {
        unlockedGear[2].unlockedGear = new List<int>(gear);
    }

    public int GetTotalGearUnlocked()
    {
        // All three lists must be set first, because a new slot's list is null until its setter
        // runs.
        return unlockedGear[0].unlockedGear.Count + unlockedGear[1].unlockedGear.Count + unlockedGear[2].unlockedGear.Count;
    }

    public string ToJson()
    {
        return JsonUtility.ToJson(this);
    }
}
