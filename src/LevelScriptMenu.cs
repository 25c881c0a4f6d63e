using UnityEngine;
using UnityEngine.UI;

public partial class LevelScriptMenu : MonoBehaviour
{
    public void SendData()
    {
        Called = true;

        if (CheckPointNumber < DataSaveManager.activecheckpoints)
        {
            Cost = 0;
        }

        if (!locked)
        {
            sfx.PlaySound(5);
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
