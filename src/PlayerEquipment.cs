/*
 * Reads the saved skin, uniform, boots and ball indices from PlayerPrefs, with 0 when a key is
 * missing, and resolves the gear through GearManager. For any item that is out of range or not
 * owned, it falls back to index 0 and writes that choice back. The chosen gear sits in a
 * three-slot list in the fixed order uniform, boots, ball, which the getters and stat sums read by
 * position. EquipNewGear swaps slots and saves the IDs, and EquipNewSkin saves a changed skin.
 * This relies on GearManager's Awake having set IDs and ownership, which Unity runs before Start
 * when both objects are active at load.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class PlayerEquipment : MonoBehaviour
{
    public GearManager gearManager;

    private List<Gear> playerGear;
    private int currentSkin;
    /// <summary>
    /// Computed once in Start; EquipNewGear does not refresh them.
    /// </summary>
    private int currentPower, currentEffect, currentAccuracy;

    // Start is called before the first frame update
    void Start()
    {
        GetEquippedGear(out playerGear);
        currentPower = GetCurrentPower();
        currentEffect = GetCurrentEffect();
        currentAccuracy = GetCurrentAccuracy();
    }

    void GetEquippedGear(out List<Gear> playerGear)
    {
        playerGear = new List<Gear>();

        // This local shadows the field and is copied into it at the end.
        int currentSkin = 0;
        int currentUniform = 0;
        int currentBoots = 0;
        int currentBall = 0;

        if (PlayerPrefs.HasKey("CurrentSkin"))
        {
            currentSkin = PlayerPrefs.GetInt("CurrentSkin");
        }

        if (PlayerPrefs.HasKey("CurrentUniform"))
        {
            currentUniform = PlayerPrefs.GetInt("CurrentUniform");
        }

        if (PlayerPrefs.HasKey("CurrentBoots"))
        {
            currentBoots = PlayerPrefs.GetInt("CurrentBoots");
        }

        if (PlayerPrefs.HasKey("CurrentBall"))
        {
            currentBall = PlayerPrefs.GetInt("CurrentBall");
        }

        Gear uniform;
        gearManager.GetUniform(currentUniform, out uniform);

        Gear boots;
        gearManager.GetBoots(currentBoots, out boots);

        Gear ball;
        gearManager.GetBall(currentBall, out ball);

        // Falls back to entry 0 both for an out-of-range index and for unowned gear; entry 0 must
        // exist, because GetID is called on the result.
        if (uniform == null)
        {
            gearManager.GetUniform(0, out uniform);
            PlayerPrefs.SetInt("CurrentUniform", uniform.GetID());
        }
        else if (!uniform.IsOwned())
        {
            gearManager.GetUniform(0, out uniform);
            PlayerPrefs.SetInt("CurrentUniform", uniform.GetID());
        }

        if (boots == null)
        {
            gearManager.GetBoots(0, out boots);
            PlayerPrefs.SetInt("CurrentBoots", boots.GetID());
        }
        else if (!boots.IsOwned())
        {
            gearManager.GetBoots(0, out boots);
            PlayerPrefs.SetInt("CurrentBoots", boots.GetID());
        }

        if (ball == null)
        {
            gearManager.GetBall(0, out ball);
            PlayerPrefs.SetInt("CurrentBall", ball.GetID());
        }
        else if (!ball.IsOwned())
        {
            gearManager.GetBall(0, out ball);
            PlayerPrefs.SetInt("CurrentBall", ball.GetID());
        }

        playerGear.Add(uniform);
        playerGear.Add(boots);
        playerGear.Add(ball);

        // Persists any fallback IDs written above.
        PlayerPrefs.Save();
        this.currentSkin = currentSkin;
    }

    public int GetCurrentUniform()
    {
        return playerGear[0].GetID();
    }
    public int GetCurrentBoots()
    {
        return playerGear[1].GetID();
    }
    public int GetCurrentBall()
    {
        return playerGear[2].GetID();
    }
    public int GetCurrentSkin()
    {
        return currentSkin;
    }
    public int GetCurrentPower()
    {
        int output = 0;
        // Sums over the three slots; for example, powers of 2, 3 and 5 give 10. Effect and
        // accuracy work the same way.
        for (int i = 0; i < playerGear.Count; i++)
        {
            output += playerGear[i].GetPower();
        }
        return output;
    }

    public int GetCurrentEffect()
    {
        int output = 0;
        for (int i = 0; i < playerGear.Count; i++)
        {
            output += playerGear[i].GetEffect();
        }
        return output;
    }

    public int GetCurrentAccuracy()
    {
        int output = 0;
        for (int i = 0; i < playerGear.Count; i++)
        {
            output += playerGear[i].GetAccuracy();
        }
        return output;
    }

    public void EquipNewGear(Gear uniform,Gear boots,Gear ball)
    {
        if(uniform != null)
        {
            // RemoveAt followed by Insert keeps the slot order; a null argument leaves that slot
            // and its saved ID unchanged.
            playerGear.RemoveAt(0);
            playerGear.Insert(0, uniform);
            PlayerPrefs.SetInt("CurrentUniform", uniform.GetID());
        }
        if(boots != null)
        {
            playerGear.RemoveAt(1);
            playerGear.Insert(1, boots);
            PlayerPrefs.SetInt("CurrentBoots", boots.GetID());
        }

        if(ball != null)
        {
            playerGear.RemoveAt(2);
            playerGear.Insert(2, ball);
            PlayerPrefs.SetInt("CurrentBall", ball.GetID());
        }

        PlayerPrefs.Save();
    }

    public void EquipNewSkin(int skin)
    {
        // Re-equipping the current skin skips the write.
        if(skin != currentSkin)
        {
            currentSkin = skin;
            PlayerPrefs.SetInt("CurrentSkin", currentSkin);
            PlayerPrefs.Save();
        }
    }

}
