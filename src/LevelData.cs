/*
 * Holds the settings of a level as public fields on a single object kept across scene loads and
 * reached through the lazily created Instance.
 */
using UnityEngine;

public class LevelData : MonoBehaviour
{
    static LevelData instance;

    public static LevelData Instance
    {
        get
        {
            // Reuses an object named LevelData already in the scene, adding the component if it
            // lacks one, and creates the object only when none exists.
            if (instance == null)
            {
                GameObject go = GameObject.Find("LevelData");
                if (go == null)
                    go = new GameObject("LevelData");
                instance = go.GetComponent<LevelData>();
                if (instance == null)
                    instance = go.AddComponent<LevelData>();
                DontDestroyOnLoad(go);
            }
            return instance;
        }
    }

    public bool IsHard;
    public int LevelInt;
    public bool IsTimer;
    public int MaxShots;
    public int GoldRew;
    public int SilverRew;
    public int BronzeRew;
    public int GoldReq;
    public int SilverReq;
    public int BronzeReq;
    public int Best;
    public int Cost;
    public int SelectedGameMode;
    public int GKLevel;
    public bool isWallKick;
    public int checkpointnumber;
    public bool DianaMobile;
}
