using System;
using UnityEngine;

//The lives and their recharge as saved under the PlayFab key "Energy"
[Serializable]
public class PlayFabEnergy
{
    public SerializableEnergyManager energy;

    public PlayFabEnergy()
    {
    }

    public PlayFabEnergy(EnergyManager manager)
    {
        energy = new SerializableEnergyManager(manager);
    }

    public string ToJson()
    {
        return JsonUtility.ToJson(this);
    }
}
