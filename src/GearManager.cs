/*
 * Assigns each gear in the three catalogs its array index as ID, then marks as owned the entries
 * whose indices are stored in DataSaveManager's unlocked lists. The lookup methods return the
 * entry at an index, or null when the index is outside the array.
 */
using UnityEngine;

public partial class GearManager : MonoBehaviour
{
    public Gear[] uniforms;
    public Gear[] boots;
    public Gear[] balls;

    public void Awake()
    {
        //Load All Gear and set it's ID
        for (int i = 0; i < uniforms.Length; i++)
        {
            uniforms[i].SetId(i);
        }

        for (int i = 0; i < boots.Length; i++)
        {
            boots[i].SetId(i);
        }

        for (int i = 0; i < balls.Length; i++)
        {
            balls[i].SetId(i);
        }

        // IDs are assigned before ownership is loaded, so both steps address the same index order.
        LoadUnlockedGear();
    }

    private void LoadUnlockedGear()
    {
        // Set Unlocked Gear 
        for (int i = 0; i < DataSaveManager.uniformsUnlocked.Count; i++)
        {
            // Each saved value is used directly as an array index, so it must lie within the
            // matching array.
            uniforms[DataSaveManager.uniformsUnlocked[i]].SetOwned();
        }

        for (int i = 0; i < DataSaveManager.bootsUnlocked.Count; i++)
        {
            boots[DataSaveManager.bootsUnlocked[i]].SetOwned();
        }

        for (int i = 0; i < DataSaveManager.ballsUnlocked.Count; i++)
        {
            balls[DataSaveManager.ballsUnlocked[i]].SetOwned();
        }
    }

    public void GetUniform(int id,out Gear uniform)
    {
        uniform = null;
        // Any id outside 0..Length-1, including negatives, leaves the result null; the other
        // lookups follow the same rule.
        if(id < uniforms.Length && id >= 0)
        {
            uniform = uniforms[id];
        }
        
    }

    public void GetBoots(int id,out Gear boots)
    {
        boots = null;
        if (id < this.boots.Length && id >= 0)
        {
            boots = this.boots[id];
        }
    }

    public void GetBall(int id, out Gear ball)
    {
        ball = null;
        if (id < this.balls.Length && id >= 0)
        {
            ball = this.balls[id];
        }
    }

}
