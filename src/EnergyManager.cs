/*
 * Keeps a count of lives, a cap and one next-recharge time. CheckForRecharges adds every life that
 * has come due since that time, and UpdateEnergyFromManager copies changes made through
 * DataSaveManager into this object. Both raise static events with the number of lives gained or
 * spent and the seconds left to the next recharge, so listeners need no reference to an instance.
 */
using System;

// The lives clock: below the maximum one life comes back every rechargeSeconds, also while the game is closed.
public class EnergyManager
{
    public static event Action<int, int> onEnergyGain;
    public static event Action<int, int> onEnergySpent;

    const int rechargeSeconds = 900;

    int energy;
    int maxEnergy;
    DateTime rechargeDate;

    public EnergyManager(SerializableDateTime rechargeDate, int energy, int maxEnergy)
    {
        this.rechargeDate = rechargeDate.ToDateTime();
        this.energy = energy;
        this.maxEnergy = maxEnergy;
    }

    public SerializableDateTime GetRechargeDate()
    {
        return new SerializableDateTime(rechargeDate);
    }

    public int GetEnergy()
    {
        return energy;
    }

    public int GetMaxEnergy()
    {
        return maxEnergy;
    }

    public bool IsRecharging()
    {
        return energy < maxEnergy;
    }

    public int GetTimeToRecharge()
    {
        if (!IsRecharging())
            return 0;
        // Rounds up so a partial second still counts, e.g. 12.3 seconds left reports 13; a
        // recharge time already passed reports 0, never a negative.
        return Math.Max(0, (int)Math.Ceiling((rechargeDate - GlobalDateTime.GetLocalDateTime()).TotalSeconds));
    }

    public void CheckForRecharges()
    {
        int gained = 0;
        DateTime now = GlobalDateTime.GetLocalDateTime();
        // Catches up on every interval missed, stepping from the old due time rather than from now
        // so leftover time is kept: with 1 of 5 lives and the due time 40 minutes past, it adds 3
        // lives and leaves the next due 5 minutes ahead.
        while (IsRecharging() && now >= rechargeDate)
        {
            energy++;
            gained++;
            rechargeDate = rechargeDate.AddSeconds(rechargeSeconds);
        }
        if (gained == 0)
            return;
        DataSaveManager.lives = energy;
        DataSaveManager.SaveData();
        if (onEnergyGain != null)
            onEnergyGain(gained, GetTimeToRecharge());
    }

    public void UpdateEnergyFromManager()
    {
        // Taken before energy is overwritten below: positive when lives were added elsewhere,
        // negative when they were spent.
        int change = DataSaveManager.lives - energy;
        // Going from full to below the cap starts a fresh interval from now, since the stored due
        // time went stale while full; this must read energy before the line that overwrites it.
        if (energy >= maxEnergy && DataSaveManager.lives < DataSaveManager.maxLives)
            rechargeDate = GlobalDateTime.GetLocalDateTime().AddSeconds(rechargeSeconds);
        energy = DataSaveManager.lives;
        maxEnergy = DataSaveManager.maxLives;
        if (change > 0 && onEnergyGain != null)
            onEnergyGain(change, GetTimeToRecharge());
        else if (change < 0 && onEnergySpent != null)
            onEnergySpent(-change, GetTimeToRecharge());
    }
}
