// The Home scene's online menu: a mode is picked, an opponent is found (ranked games over PlayFab, or the first Photon room), the VS window stakes the fees and the match scene loads; it also relays the Facebook and friend-list events of this scene.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Mostly forwards calls between the connection managers and the screens; the three flags track the
/// first connection, a search waiting for one, and a Facebook login in progress.
/// </summary>
public class MultiplayerManagerV2 : MonoBehaviour
{
    public VSWindow vsWindow;
    public ModeManager modeManager;
    public FriendUI frUI;
    public GameObject messagePanel;
    public Text messageText;
    public Image oppPic;

    AnimatorControler animCon;
    bool _connected, _searchOnConnect, _fbLogging;
    /// <summary>
    /// Time of the last friend refresh, also reset by FriendListUpdated, which keeps refreshes at
    /// least 60 seconds apart.
    /// </summary>
    float _lastFriendUpdateTime;

    void Start()
    {
        animCon = GetComponent<AnimatorControler>();
        // Leaves any room still joined before this menu uses Photon.
        if (PhotonNetwork.inRoom)
            PhotonNetwork.LeaveRoom();
        // CancelSearchOpponent sets this same action again after a search.
        PhotonConnection.Instance.SetOnConnectAction((int)PhotonConnection.ON_CONNECT_ACTION.FIND_FRIENDS);
        // Connects at start only for a Facebook user, with the Facebook id as Photon auth id;
        // other players connect when a mode is picked.
        if (FacebookManager.Instance.IsUserLogged())
        {
            PhotonConnection.Instance.SetAuthId(FacebookManager.Instance.GetFBId());
            PhotonConnection.Instance.Connect();
        }
    }

    void Update()
    {
        if (!PhotonConnection.Instance.IsConnected())
            return;
        // Runs once per connection, and only while the mode screen is active; if the screen is
        // inactive, this step waits until it is.
        if (!_connected && modeManager.gameObject.activeInHierarchy)
        {
            _connected = true;
            MultiplayerParams.Instance._internetAvailable = true;
            modeManager.Connected();
        }
        // A search asked for before the connection finished starts on the first connected frame.
        if (_searchOnConnect)
        {
            _searchOnConnect = false;
            StartSearch();
        }
        // Refreshes the friend list at most once a minute, only outside a room and only for a
        // Facebook user.
        if (!PhotonNetwork.inRoom && FacebookManager.Instance.IsUserLogged() && Time.time - _lastFriendUpdateTime >= 60f)
        {
            _lastFriendUpdateTime = Time.time;
            FacebookManager.Instance.FillFriendList();
        }
    }

    public void ModeSelected(int mode)
    {
        // Saves the mode first, so the fee checked below is that mode's fee, e.g. mode 1 sets a
        // fee of 500.
        MultiplayerParams.Instance.SaveMPParameters((MultiplayerManager.MP_MODES)mode);
        if (MultiplayerParams.Instance.GetCoins() < MultiplayerParams.Instance.coinsFee)
        {
            ShowMessage("YOU DON'T HAVE ENOUGH COINS (" + MultiplayerParams.Instance.coinsFee + " needed)");
            return;
        }
        // The VS window opens at once; the search starts now if connected, otherwise from Update
        // after connecting. No coins are taken until JoinedBy.
        OpenVSWindow();
        if (PhotonConnection.Instance.IsConnected())
        {
            StartSearch();
        }
        else
        {
            _searchOnConnect = true;
            PhotonConnection.Instance.Connect();
        }
    }

    void StartSearch()
    {
        // With a PlayFab login, PlayFab matchmaking is used; without one, the player joins the
        // first Photon room available.
        if (PlayFabHandler.Instance.IsUserLogged())
            PlayFabHandler.Instance.matchmaker.StartMatchmaking();
        else
            PhotonConnection.Instance.JoinFirstRoomAvailable();
    }

    void OpenVSWindow()
    {
        vsWindow.gameObject.SetActive(true);
        vsWindow.SetFeePrize(MultiplayerParams.Instance.coinsFee, MultiplayerParams.Instance.coinsPrize);
        animCon.OpenMatchmaking();
    }

    public void FindOpponentWithFriend()
    {
        OpenVSWindow();
    }

    public void CancelSearchOpponent()
    {
        // Clearing the flag keeps Update from starting a search when a pending connection
        // completes.
        _searchOnConnect = false;
        PhotonConnection.Instance.SetOnConnectAction((int)PhotonConnection.ON_CONNECT_ACTION.FIND_FRIENDS);
        if (PhotonNetwork.inRoom)
            PhotonNetwork.LeaveRoom();
        vsWindow.gameObject.SetActive(false);
    }

    internal void FailConnectingToPhoton(DisconnectCause cause)
    {
        _searchOnConnect = false;
        // The error shows only while the VS window is open.
        if (vsWindow.gameObject.activeSelf)
        {
            vsWindow.gameObject.SetActive(false);
            ShowMessage("COULDN'T REACH SERVERS");
        }
    }

    internal void JoinedBy(string playFabId, string playerName)
    {
        // Lets Photon apply the master client's later LoadLevel on this client too.
        PhotonNetwork.automaticallySyncScene = true;
        vsWindow.UpdateWindow(playerName);
        vsWindow.UpdateOpponentData();
        // The fee is taken when an opponent joins, not when the mode is picked.
        MultiplayerParams.Instance.RemoveCoins();
        TopPannelInfo.UpdateCoins();
        // Subscribed just before the request; OpponentDataReceived unsubscribes on its first call,
        // so it handles a single reply.
        PlayFabHandler.onPlayerDataReceived += OpponentDataReceived;
        PlayFabHandler.Instance.GetPlayerData(playFabId);
        StartCoroutine(StakeFees());
    }

    void OpponentDataReceived(Dictionary<string, string> data)
    {
        PlayFabHandler.onPlayerDataReceived -= OpponentDataReceived;
        // Without a Data key, the opponent stays as he was.
        if (!data.ContainsKey("Data"))
            return;
        UserData opp = new UserData(JsonUtility.FromJson<PlayFabData>(data["Data"]));
        // Keeps the name of the opponent already set instead of the name in the PlayFab data.
        opp.name = MultiplayerParams.Instance.opponent.GetName();
        MultiplayerParams.Instance.SetOpponent(opp);
        vsWindow.UpdateOpponentData();
    }

    IEnumerator StakeFees()
    {
        // After a first second, refreshes the window twice, one second apart.
        yield return new WaitForSeconds(1f);
        vsWindow.UpdateWindow();
        yield return new WaitForSeconds(1f);
        vsWindow.UpdateWindow();
    }

    public void ReadyToLoadLevel()
    {
        StartCoroutine(LoadMatch());
    }

    IEnumerator LoadMatch()
    {
        // Waits a second, then only the master client loads the match scene.
        yield return new WaitForSeconds(1f);
        if (PhotonNetwork.isMasterClient)
            PhotonNetwork.LoadLevel("MultiPlayerScene");
    }

    public void GetFacebookPicture(string url)
    {
        StartCoroutine(GetPictureCR(url));
    }

    IEnumerator GetPictureCR(string url)
    {
        WWW www = new WWW(url);
        yield return www;
        // A failed download sets no picture and marks the opponent as not logged in with Facebook.
        if (www.error == null)
            oppPic.sprite = TextureToSprite.ToSprite(www.texture);
        else
            MultiplayerParams.Instance._opponentIsLoggedWithFB = false;
        www.Dispose();
    }

    void ShowMessage(string text)
    {
        messageText.text = text;
        messagePanel.SetActive(true);
    }

    public void CloseMessage()
    {
        messagePanel.SetActive(false);
    }

    public void CancelChallenge()
    {
        frUI.CancelFriendMatch();
    }

    internal void FriendListUpdated()
    {
        _lastFriendUpdateTime = Time.time;
        frUI.RefreshFriendStatus();
        PlayFabHandler.Instance.PhotonFriendsUpdated();
    }

    internal void ShowFullFriendProfile(int index)
    {
        frUI.ShowFriendProfile(index);
    }

    public void ExitFriendList()
    {
        frUI.CancelLoading();
    }

    public void ExitFriendProfileView()
    {
        animCon.OpenFacebook();
    }

    internal void FacebookLogin(int step)
    {
        // Step 0 starts the Facebook login; any other step means the account is linked.
        _fbLogging = step == 0;
        if (_fbLogging)
            frUI.UserLoggingWithFacebook();
        else
            frUI.UpdateLoggingMessage("Facebook account linked!");
    }

    internal void FacebookLoginCancelled()
    {
        _fbLogging = false;
        frUI.CancelLoading();
    }

    internal void FacebokNameLoaded(string name)
    {
        MultiplayerParams.Instance.SetName(name);
        PlayFabHandler.Instance.UpdatePlayerName(name);
        TopPannelInfo.UpdateBar();
    }

    internal void FacebookPicLoaded(bool loaded)
    {
        if (!loaded)
            return;
        // Looks up TopPannelInfo in the scene on each call.
        FindObjectOfType<TopPannelInfo>().FacebookPicLoaded();
        frUI.FacebookPicLoaded();
    }

    internal void FacebookPicUnloaded()
    {
        FindObjectOfType<TopPannelInfo>().FacebookPicUnloaded();
        frUI.FacebookPicUnloaded();
    }

    internal void UpdateLogingMessage(string message)
    {
        frUI.UpdateLoggingMessage(message);
    }

    internal bool IsUserLoggingWithFacebook()
    {
        return _fbLogging;
    }

    internal void FBIdFound(bool found)
    {
        // When the Facebook id is not found, it is inserted into the database under this user's
        // index.
        if (!found)
            DataBaseManager.Instance.InsertFacebookUser(MultiplayerParams.Instance.GetUserIndex().ToString(), FacebookManager.Instance.GetFBId());
    }

    internal void CreateUserID(string id)
    {
        // Builds the new record from the profile saved on this device, under the new id.
        UserData user = new UserData(id);
        user.LoadUserFromLocal();
        user.name = FacebookManager.Instance.GetFBName();
        MultiplayerParams.Instance.SetUser(user);
        DataBaseManager.Instance.CreateUserData(user);
    }

    internal void SetUserData(string json)
    {
        // Receiving the data ends the Facebook login, so the flag is cleared first.
        _fbLogging = false;
        UserData user = new UserData(JsonUtility.FromJson<UserData>(json));
        user.CompareProgress();
        MultiplayerParams.Instance.SetUser(user);
        user.SaveDataToLocal();
        TopPannelInfo.UpdateBar();
    }

    internal void SetOpponentData(string json)
    {
        MultiplayerParams.Instance.SetOpponent(new UserData(JsonUtility.FromJson<UserData>(json)));
        vsWindow.UpdateOpponentData();
    }

    internal void ErrorObtainingUserData()
    {
        _fbLogging = false;
        frUI.ErrorFacebookLogin();
    }

    internal void UserUpdated()
    {
        TopPannelInfo.UpdateCoins();
    }
}
