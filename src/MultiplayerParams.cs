using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// The online side's shared state: the local user and the opponent, the chosen cup with its fee and prize, and the match settings.
public class MultiplayerParams
{
    static readonly int[] fees = { 100, 500, 1000 };

    public static readonly MultiplayerParams Instance = new MultiplayerParams();

    public UserData localUser = new UserData();
    public UserData opponent = new UserData();
    public int coinsFee = fees[0];
    public int coinsPrize = 2 * fees[0];
    public bool _internetAvailable;
    public bool _opponentIsLoggedWithFB;
    public float _allowedShootTime = 5f;

    MultiplayerManager.MP_MODES selectedMode;

    MultiplayerParams()
    {
        localUser.LoadUserFromLocal();
    }

    public void GetUser(out UserData user)
    {
        user = localUser;
    }

    // A cloud profile taken in the conflict screen has no database id: it keeps this device's and goes up to the database.
    public void SetUser(UserData user)
    {
        if (user.id == 0 && localUser.id != 0)
        {
            user.id = localUser.id;
            SendAfterTimeWindow(DataBaseManager.Instance.UpdateUserData);
        }
        localUser = user;
    }

    // The database skips a save sooner than its time window after the last query, so the profile goes once that has passed.
    public void SendAfterTimeWindow(Action<UserData> send)
    {
        DataBaseManager.Instance.StartCoroutine(AfterTimeWindow(send));
    }

    IEnumerator AfterTimeWindow(Action<UserData> send)
    {
        yield return new WaitForSeconds(DataBaseManager.Instance.timeWindow);
        send(localUser);
    }

    public void SetOpponent(UserData user)
    {
        opponent = user;
    }

    public string GetName()
    {
        return localUser.GetName();
    }

    public void SetName(string name)
    {
        localUser.name = name;
        localUser.SaveDataToLocal();
    }

    public string GetOpponentUsername()
    {
        return opponent.GetName();
    }

    public int GetUserIndex()
    {
        return localUser.GetDBIndex();
    }

    public int GetCurrLevel()
    {
        return localUser.GetLevel();
    }

    public void SetFlag(int flag)
    {
        localUser.flag = flag;
        localUser.SaveDataToLocal();
    }

    public int GetCoins()
    {
        return localUser.GetCoin();
    }

    public void ModifyUserCoins(int delta)
    {
        localUser.coin = Mathf.Max(0, localUser.coin + delta);
        localUser.SaveDataToLocal();
        GPGSManager.Instance.UnlockProfileAchievements(localUser);
        SendAfterTimeWindow(DataBaseManager.Instance.UpdateCoins);
    }

    // Takes the entry fee of the chosen cup.
    public void RemoveCoins()
    {
        ModifyUserCoins(-coinsFee);
    }

    public void SaveMPParameters(MultiplayerManager.MP_MODES mode)
    {
        selectedMode = mode;
        coinsFee = fees[(int)mode];
        coinsPrize = 2 * coinsFee;
    }

    public MultiplayerManager.MP_MODES GetSelectedMode()
    {
        return selectedMode;
    }

    public int GetOnlineMode()
    {
        return (int)selectedMode;
    }

    // Skin, uniform, boots and ball equipped, as the opponent's CharactersLoader reads them.
    public void GetCurrentGear(out List<int> gear)
    {
        gear = new List<int> { PlayerPrefs.GetInt("CurrentSkin", 0), PlayerPrefs.GetInt("CurrentUniform", 0), PlayerPrefs.GetInt("CurrentBoots", 0), PlayerPrefs.GetInt("CurrentBall", 0) };
    }

    // result: 0 lost (the fee is gone), 1 tie (the fee comes back), otherwise won (the prize).
    public void SaveUserDataAfterGame(int totalGoals, int result, int expEarned)
    {
        localUser.totalgames++;
        localUser.goals += totalGoals;
        if (result == 0)
        {
            localUser.losegames++;
            localUser.currentWinStreak = 0;
        }
        else if (result == 1)
        {
            localUser.coin += coinsFee;
            localUser.currentWinStreak = 0;
        }
        else
        {
            localUser.wongames++;
            localUser.coin += coinsPrize;
            localUser.currentWinStreak++;
            localUser.winstreak = Mathf.Max(localUser.winstreak, localUser.currentWinStreak);
            if (selectedMode == MultiplayerManager.MP_MODES.COPA1) localUser.cup0++;
            else if (selectedMode == MultiplayerManager.MP_MODES.COPA2) localUser.cup1++;
            else localUser.cup2++;
        }
        localUser.AddExp(expEarned);
        localUser.SaveDataToLocal();
        GPGSManager.Instance.UnlockProfileAchievements(localUser);
        PlayerDataUpdater.UpdateUserData();
        SendAfterTimeWindow(DataBaseManager.Instance.UpdateUserData);
    }
}
