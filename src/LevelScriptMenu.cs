/*
 * Represents one level button on the level map: it holds the level's settings and rewards in
 * serialized fields and, when the level is not locked, copies them into the shared LevelData
 * instance and opens the level details window. Static fields carry menu state shared with the menu
 * animator controller, such as whether a menu change was called, the last level passed and whether
 * an animation is running.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class LevelScriptMenu : MonoBehaviour
{
    /// <summary>
    /// References to the button's visual parts: lock, stars, level label and current-level marker.
    /// </summary>
    [System.Serializable]
    public class Items
    {
        public Image DownPart;
        public GameObject Lock;
        public GameObject StarsParent;
        public Text LevelText;
        public Image[] Stars;
        public GameObject CurrentLevel;
    }

    public static bool Called;
    public static int LastLevelPassed;
    public static bool animating;
    public static int levelsDone;

    public SFX sfx;
    public GameObject Window;   /*level details window*/
    public Items LevelItems = new Items();

    public int Cost;
    public bool IsHard;
    public bool IsTimer;
    public int MaxShots;
    public int GoldRew;
    public int SilverRew;
    public int BronzeRew;
    public int GoldReq;
    public int SilverReq;
    public int BronzeReq;
    public int SelectedGameMode;
    public int GKLevel;
    public bool Wall;           /*wall kick*/

    public int LevelInt;
    public int Best;
    public int Grade;
    public int CheckPointNumber;
    public bool locked;

    public void SendData()
    {
        Called = true;

        // A checkpoint below the number of active checkpoints costs nothing to play. Called and
        // Cost are changed even when the level is locked.
        if (CheckPointNumber < DataSaveManager.activecheckpoints)
        {
            Cost = 0;
        }

        if (!locked)
        {
            sfx.PlaySound(5);
            // All values must be copied before ReciveUpdateData, since the details window
            // refreshes from LevelData.
            var data = LevelData.Instance;
            Window.SetActive(true);
            data.IsHard = IsHard;
            data.LevelInt = LevelInt;
            data.IsTimer = IsTimer;
            data.MaxShots = MaxShots;
            data.GoldRew = GoldRew;
            data.SilverRew = SilverRew;
            data.BronzeRew = BronzeRew;
            data.GoldReq = GoldReq;
            data.SilverReq = SilverReq;
            data.BronzeReq = BronzeReq;
            data.Best = Best;
            data.Cost = Cost;
            data.SelectedGameMode = SelectedGameMode;
            data.GKLevel = GKLevel;
            data.isWallKick = Wall;
            data.checkpointnumber = CheckPointNumber;

            Window.GetComponent<LevelDetails>().ReciveUpdateData();
        }


    }

    public void PlaySound(int SoundInt)
    {
        sfx.PlaySound(SoundInt);
    }

}
