/*
 * Save-file snapshot of energy state: it is built from a live EnergyManager, or from save defaults
 * when there is none, and ToEnergyManager turns it back into a manager.
 */
using System;
using UnityEngine;

[Serializable]
public class SerializableEnergyManager 
{
	public SerializableDateTime date;
	public int energy;
	public int maxEnergy;

	public SerializableEnergyManager(EnergyManager manager)
	{
		if (manager != null) {
			this.date = manager.GetRechargeDate();
			this.energy = manager.GetEnergy();
			this.maxEnergy = manager.GetMaxEnergy();
		} else {
			this.date = new SerializableDateTime(GlobalDateTime.GetLocalDateTime());
			this.energy = (int)DataSaveManager.lives;
			this.maxEnergy = DataSaveManager.maxLives;
		}
	}

	internal EnergyManager ToEnergyManager()
	{
		return new EnergyManager(this.date, this.energy, this.maxEnergy);
	}
}
