using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

// InitScene: loads the save, logs the player in (Facebook when last logged so, else as a guest) and goes on to Home,
// also when the login fails or takes too long.
public class GameInitializer : MonoBehaviour
{
    public Text loadingText;
    public float maxLoginTime = 20f;

    bool _loadingHome;

    void Start()
    {
        DataSaveManager.LoadData();
        UserData local = new UserData();
        local.LoadUserFromLocal();
        MultiplayerParams.Instance.SetUser(local);
        FacebookManager.onFacebookLogin += OnFacebookLogin;
        Invoke("LoginTimeout", maxLoginTime);

        if (DataSaveManager.LoggedType == 2)
        {
            UpdateLogging("Logging in with Facebook...");
            FacebookManager.Instance.FacebookLogin();
        }
        else
            GuestLogin();
    }

    void OnDestroy()
    {
        FacebookManager.onFacebookLogin -= OnFacebookLogin;
    }

    void GuestLogin()
    {
        UpdateLogging("Logging in...");
        PlayFabHandler.Instance.PlayFabLogin();
        DataBaseManager.Instance.GetUserID(SystemInfo.deviceUniqueIdentifier);
    }

    void OnFacebookLogin(bool valid)
    {
        if (valid)
            DataBaseManager.Instance.GetUserID(SystemInfo.deviceUniqueIdentifier);
    }

    public void FacebookLoginError()
    {
        DataSaveManager.LoggedType = 1;
        GuestLogin();
    }

    public void UpdateLogging(string message)
    {
        Debug.Log(message);
        if (loadingText)
            loadingText.text = message;
    }

    // A new database id: the profile saved on this device goes up under it.
    public void CreateUserData(string id)
    {
        UserData u = new UserData(id);
        u.LoadUserFromLocal();
        if (FacebookManager.Instance.IsUserLogged())
            u.name = FacebookManager.Instance.GetFBName();
        MultiplayerParams.Instance.SetUser(u);
        DataBaseManager.Instance.CreateUserData(u);
    }

    public void SetLocalUser(string json)
    {
        UserData u = new UserData(JsonUtility.FromJson<UserData>(json));
        bool localAhead = u.CompareProgress();
        MultiplayerParams.Instance.SetUser(u);
        MultiplayerParams.Instance._internetAvailable = true;
        u.SaveDataToLocal();

        if (u.GetFlag() == 0 && u.GetNormalizedLevel() == 1)
            DataBaseManager.Instance.GetCountryCode();
        else if (u.GetNormalizedLevel() == 0)
            u.NormalizeLevel();
        else if (localAhead)
            MultiplayerParams.Instance.SendAfterTimeWindow(DataBaseManager.Instance.UpdateUserData);
        else
            StartCoroutine(LoadHome());
    }

    public void NewUserFlag(int flag)
    {
        MultiplayerParams.Instance.SetFlag(flag);
        DataBaseManager.Instance.UpdateFlag(MultiplayerParams.Instance.GetUserIndex(), flag);
        StartCoroutine(LoadHome());
    }

    public void UserUpdated()
    {
        StartCoroutine(LoadHome());
    }

    // The database failed: the game goes on with the profile saved here.
    public void ErrorReadingDB()
    {
        StartCoroutine(LoadHome());
    }

    public void PhotonConnectionResponse(bool connected)
    {
        MultiplayerParams.Instance._internetAvailable = connected;
        if (!connected)
            UpdateLogging("Couldn't connect to the game servers.");
    }

    void LoginTimeout()
    {
        StartCoroutine(LoadHome());
    }

    public IEnumerator LoadHome()
    {
        if (_loadingHome)
            yield break;
        _loadingHome = true;
        if (FacebookManager.Instance.IsUserLogged() && FacebookManager.Instance.GetFBName() != string.Empty)
            MultiplayerParams.Instance.SetName(FacebookManager.Instance.GetFBName());
        DataSaveManager.SaveData();
        UpdateLogging("Loading...");
        float start = Time.time;
        while (PlayFabHandler.Instance.IsBusy() && Time.time - start < 5f)
            yield return null;
        if (PlayFabHandler.Instance.IsUserLogged())
            MultiplayerParams.Instance._internetAvailable = true;
        MacroAdsManager.Instance.ShowInterstitialOnStart();
        SceneManager.LoadScene("Home");
    }
}
