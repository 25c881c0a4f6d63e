//Sends the local save to the player's PlayFab data when signed in
public static class PlayerDataUpdater
{
    static bool IsLogged()
    {
        return PlayFabHandler.Instance != null && PlayFabHandler.Instance.IsUserLogged();
    }

    public static void UpdateUserData()
    {
        if (IsLogged())
            PlayFabHandler.Instance.UpdatePlayerData();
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
            PlayFabHandler.Instance.UpdatePlayerGearCurrency();
    }
}
