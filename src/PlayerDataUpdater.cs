//Sends the local save to the player's PlayFab data when signed in; the profile ("Data") goes up with
//the gear, energy and levels, which are read back with it (AccountConflictComparer)
public static class PlayerDataUpdater
{
    static bool IsLogged()
    {
        return PlayFabHandler.Instance != null && PlayFabHandler.Instance.IsUserLogged();
    }

    static void UpdateWholeSave()
    {
        PlayFabHandler.Instance.UpdatePlayerGearCurrency();
        PlayFabHandler.Instance.UpdatePlayerEnergy();
        PlayFabHandler.Instance.UpdatePlayerLevels();
    }

    public static void UpdateUserData()
    {
        if (IsLogged())
            UpdateWholeSave();
    }

    public static void UpdateUserEnergy()
    {
        if (IsLogged())
            PlayFabHandler.Instance.UpdatePlayerEnergy();
    }

    public static void UpdateUserLevels()
    {
        if (IsLogged())
            PlayFabHandler.Instance.UpdatePlayerLevels();
    }

    public static void UpdateUserGearAndCurrency()
    {
        if (IsLogged())
            UpdateWholeSave();
    }
}
