/*
 * Runs the start-up sequence: it loads the save, puts the local profile in place and starts a
 * Facebook or guest login. The public methods carry on from the results of the database and login
 * requests, and many of them end in LoadHome. A timer started in Start also calls LoadHome, and
 * the _loadingHome flag lets only the first of these calls load the scene.
 */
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

    /// <summary>
    /// Set by the first LoadHome to run; later calls from the timeout or a late result return at
    /// once.
    /// </summary>
    bool _loadingHome;

    void Start()
    {
        DataSaveManager.LoadData();
        UserData local = new UserData();
        local.LoadUserFromLocal();
        // The locally saved profile is set before any login, so a user is in place even when every
        // request fails.
        MultiplayerParams.Instance.SetUser(local);
        FacebookManager.onFacebookLogin += OnFacebookLogin;
        // Started before either login path, so it covers both.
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
        // Unsubscribes so the static event stops calling into this object once it is destroyed.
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
        // Recorded as the login type so that, once the data is saved, a later start goes to the
        // guest path instead of Facebook.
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
        UserData user = new UserData(id);
        user.LoadUserFromLocal();
        if (FacebookManager.Instance.IsUserLogged())
            user.name = FacebookManager.Instance.GetFBName();
        MultiplayerParams.Instance.SetUser(user);
        DataBaseManager.Instance.CreateUserData(user);
    }

    public void SetLocalUser(string json)
    {
        UserData user = new UserData(JsonUtility.FromJson<UserData>(json));
        bool localAhead = user.CompareProgress();
        MultiplayerParams.Instance.SetUser(user);
        MultiplayerParams.Instance._internetAvailable = true;
        user.SaveDataToLocal();

        // Only one follow-up runs: a flag of 0 with normalized level 1 asks for the country code,
        // a normalized level of 0 normalizes it, otherwise localAhead sends the profile after the
        // database's time window. Only the last branch calls LoadHome here; in the others Home
        // comes from another call into this class or from the timeout.
        if (user.GetFlag() == 0 && user.GetNormalizedLevel() == 1)
            DataBaseManager.Instance.GetCountryCode();
        else if (user.GetNormalizedLevel() == 0)
            user.NormalizeLevel();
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
        // Copies the Facebook name over the profile's only when it is not empty.
        if (FacebookManager.Instance.IsUserLogged() && FacebookManager.Instance.GetFBName() != string.Empty)
            MultiplayerParams.Instance.SetName(FacebookManager.Instance.GetFBName());
        DataSaveManager.SaveData();
        UpdateLogging("Loading...");
        float start = Time.time;
        // Gives a pending PlayFab request up to 5 seconds, checked once a frame, before the scene
        // changes.
        while (PlayFabHandler.Instance.IsBusy() && Time.time - start < 5f)
            yield return null;
        // A PlayFab login alone is enough to mark the internet as available.
        if (PlayFabHandler.Instance.IsUserLogged())
            MultiplayerParams.Instance._internetAvailable = true;
        MacroAdsManager.Instance.ShowInterstitialOnStart();
        SceneManager.LoadScene("Home");
    }
}
