/*
 * Drives the multiplayer menu as a state machine: currentState decides which panels UpdateScreen
 * shows, button handlers and callbacks change it, and Update runs timers for each state: login
 * timeout, matchmaking retries, online user counts and friend refreshes. Login goes through
 * database requests whose replies are routed by currentExpectedResponse, so SetUserData and
 * GetUserDataFailed can tell the player's own data, a Facebook lookup and an opponent apart. Once
 * the player's data is settled, AllowPhotonConnection connects to Photon and
 * PhotonConnectionResponse moves the menu to mode selection. A match removes coins, fetches the
 * opponent's data, then has the master client load the match scene.
 */
using Facebook.Unity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public partial class MultiplayerManager : Photon.MonoBehaviour {
    public enum SCREEN_STATE { MAIN_SCREEN, NOT_LOGGED, LOGGING, SELECTING_MODE, MATCHING, PROFILEVIEW, STOREVIEW, FRIENDLISTVIEW, FRIENDPROFILEVIEW }
    public enum MP_MODES { COPA1, COPA2, COPA3 }
    /// <summary>
    /// Names the database request now waiting for a reply; the reply and failure handlers below
    /// branch on it, so each request must set it.
    /// </summary>
    enum DB_RESPONSE { USERDATA, NORMALIZEDLEVEL, FB_USERID, OPPDATA, USERID }

    public GameObject friendListPanel, storePanel, loginScreen, modesScreen, loadingScreen, backButton, mainScreen;
    public GameObject playerPanel, logOutButton, matchingPanel, profilePanel, friendProfilePanel;
    public GameObject appInvite, friendViewButton, loadingGameText, cancelMatchingButton, errorPanel;
    public Text oppName, errorText, loadingText, countText, userName;
    public InputField nameInput;
    public Image oppPic;
    public FriendUI frUI;

    float waitOpponentMaxTime;
    MP_MODES selected_mode;
    SCREEN_STATE currentState;
    DB_RESPONSE currentExpectedResponse;
    bool _linkedAccount, _matching;
    /// <summary>
    /// Separate timers read by Update: elapsedLoggingTime for the 60 second login timeout,
    /// elapsedMatchingTime for the 5 second matchmaking retry, elapsedLoggedTime for the 5 second
    /// user count refresh, and _lastFriendUpdateTime, a Time.time stamp for the 60 second friend
    /// list refresh.
    /// </summary>
    float elapsedLoggedTime, elapsedLoggingTime, elapsedMatchingTime, _lastFriendUpdateTime;

    public MultiplayerManager()
    {
        waitOpponentMaxTime = 4f;
    }

    private void Awake()
    {
        // Start from the main screen with the first mode selected; UpdateScreen hides every other
        // panel for this state.
        selected_mode = MP_MODES.COPA1;
        currentState = SCREEN_STATE.MAIN_SCREEN;
        UpdateScreen();

        _linkedAccount = false;
        oppName.text = "?????";
    
    }


    // Use this for initialization
    void Start () {

        // When a Photon connection already exists, the login flow is skipped: any room still
        // joined is left and the menu opens straight on mode selection, with the Photon username
        // set to the stored user index.
        if ( PhotonConnection.Instance.IsConnected() )
        {
            if (PhotonNetwork.inRoom)
            { 
                PhotonNetwork.LeaveRoom();
            }

            currentState = SCREEN_STATE.SELECTING_MODE;
            _matching = false;
            UpdateScreen();

            LoadPlayerPanel();
            PhotonConnection.Instance.SetUsername(MultiplayerParams.Instance.GetUserIndex().ToString());
        }

	}

    public SCREEN_STATE GetCurrentState()
    {
        return currentState;
    }

    /// <summary>
    /// Sends the player back to mode selection with an error when matchmaking finds no room.
    /// </summary>
    internal void NoRoomCreatedOrFound()
    {
        currentState = SCREEN_STATE.SELECTING_MODE;
        errorPanel.SetActive(true);
        errorText.text = "COULDN'T FIND ROOM TO PLAY.";
        UpdateScreen();
    }

    internal void LoadLobby()
    {
        currentState = SCREEN_STATE.LOGGING;
        loadingText.text = "LOADING GAME MODES";
        UpdateScreen();
    }

    
    /// <summary>
    /// Applies currentState to the panels. Only MAIN_SCREEN sets every panel; the other cases
    /// toggle just the panels they touch, so what the player sees also depends on the state before.
    /// For example, STOREVIEW leaves playerPanel as SELECTING_MODE left it.
    /// </summary>
    private void UpdateScreen()
    {
        switch (currentState)
        {
            case SCREEN_STATE.MAIN_SCREEN:
                friendListPanel.SetActive(false);
                storePanel.SetActive(false);
                loginScreen.SetActive(false);
                modesScreen.SetActive(false);
                loadingScreen.SetActive(false);
                backButton.SetActive(false);
                mainScreen.SetActive(true);
                playerPanel.SetActive(false);
                logOutButton.SetActive(false);
                matchingPanel.SetActive(false);
                profilePanel.SetActive(false);
                friendProfilePanel.SetActive(false);
                break;

            case SCREEN_STATE.NOT_LOGGED:
                mainScreen.SetActive(false);
                loginScreen.SetActive(true);
                backButton.SetActive(true);
                logOutButton.SetActive(false);
                loadingScreen.SetActive(false);

                break;

            case SCREEN_STATE.LOGGING:
                backButton.SetActive(false);
                mainScreen.SetActive(false);
                loadingScreen.SetActive(true);
                loginScreen.SetActive(false);
                modesScreen.SetActive(false);
                matchingPanel.SetActive(false);

                break;

            case SCREEN_STATE.SELECTING_MODE:

                // Entering mode selection restarts the 5 second user count timer in Update.
                elapsedLoggedTime = 0;
                friendListPanel.SetActive(false);
                storePanel.SetActive(false);
                mainScreen.SetActive(false);
                loadingScreen.SetActive(false);
                playerPanel.SetActive(true);
                modesScreen.SetActive(true);
                loginScreen.SetActive(false);
                backButton.SetActive(true);
                logOutButton.SetActive(true);
                matchingPanel.SetActive(false);
                profilePanel.SetActive(false);

                // The friend list button and app invite are only usable with a Facebook login;
                // otherwise the button is disabled and its label dimmed to a quarter alpha.
                if (FacebookManager.Instance.IsUserLogged())
                {
                    appInvite.SetActive(true);
                    friendViewButton.GetComponent<Button>().interactable = true;
                    friendViewButton.GetComponentInChildren<Text>().color = new Color(1f, 1f, 1f, 1f);
                }
                else
                {
                    appInvite.SetActive(false);
                    friendViewButton.GetComponent<Button>().interactable = false;
                    friendViewButton.GetComponentInChildren<Text>().color = new Color(1f, 1f, 1f, 0.25f);
                }

                break;

            case SCREEN_STATE.MATCHING:

                modesScreen.SetActive(false);
                backButton.SetActive(false);

                // Each new match search clears the opponent name and restarts the profile picture
                // animation, which SetUserData and GetPictureCR stop later.
                oppName.text = "??????";
                matchingPanel.SetActive(true);
                loadingGameText.SetActive(false);
                cancelMatchingButton.SetActive(true);
                ProfilePicMatchAnimator.AnimateProfilePic();

                logOutButton.SetActive(false);


                break;

            case SCREEN_STATE.PROFILEVIEW:

                storePanel.SetActive(false);
                playerPanel.SetActive(false);
                modesScreen.SetActive(false);
                logOutButton.SetActive(false);
                profilePanel.SetActive(true);

                break;

            case SCREEN_STATE.STOREVIEW:

                modesScreen.SetActive(false);
                logOutButton.SetActive(false);
                storePanel.SetActive(true);

                break;

            case SCREEN_STATE.FRIENDLISTVIEW:

                storePanel.SetActive(false);
                playerPanel.SetActive(false);
                modesScreen.SetActive(false);
                logOutButton.SetActive(false);
                friendListPanel.SetActive(true);
                friendProfilePanel.SetActive(false);
                break;

            case SCREEN_STATE.FRIENDPROFILEVIEW:

                friendListPanel.SetActive(false);
                friendProfilePanel.SetActive(true);

                break;

            default:
                break;
        }
        
    }

    /// <summary>
    /// Marks the friend list as fresh so Update in FRIENDLISTVIEW waits a full 60 seconds before
    /// asking for it again.
    /// </summary>
    internal void FriendListUpdated()
    {
        _lastFriendUpdateTime = Time.time;
        frUI.RefreshFriendStatus();
    }

    internal void ErrorReadingDB(string error)
    {
        // The message shown depends on which request failed; for USERDATA and NORMALIZEDLEVEL a
        // fixed text replaces the raw error, while any other request shows the error string as
        // given.
        switch (currentExpectedResponse)
        {   
            case DB_RESPONSE.USERDATA:
                errorPanel.SetActive(true);
                errorText.text = "Couldn't retrieve user data from servers.";
                break;

            case DB_RESPONSE.NORMALIZEDLEVEL:
                errorPanel.SetActive(true);
                errorText.text = "Couldn't retrieve user progress from servers.";
                break;

            default:
                errorPanel.SetActive(true);
                errorText.text = error;
                break;

        }

        Debug.LogError(error);
    }

    internal void SetUserData(string text)
    {

        string usertext = text;
        Debug.Log(usertext);

        // A plain "SUCCESS" reply carries no user JSON, so it is ignored here before parsing.
        if (usertext == "SUCCESS")
            return;

        UserData userData = new UserData(JsonUtility.FromJson<UserData>(usertext));

        // The three login lookups all return the player's own record: it is checked against local
        // progress, stored in MultiplayerParams and saved locally.
        if (currentExpectedResponse == DB_RESPONSE.USERDATA || currentExpectedResponse == DB_RESPONSE.FB_USERID || currentExpectedResponse == DB_RESPONSE.USERID)
        {
            userData.CompareProgress();
            MultiplayerParams.Instance.SetUser(userData);
            userData.SaveDataToLocal();

            //First time user
            if (userData.GetFlag() == 0 && userData.GetNormalizedLevel() == 1)
            {
                DataBaseManager.Instance.GetCountryCode();
            }
            else
            {
                // A normalized level of 0 means the record has not been normalized yet:
                // NormalizeLevel is called and currentExpectedResponse becomes NORMALIZEDLEVEL, so
                // a later reply or error is read as part of that step; UserNormalizedInDB then
                // continues the login. Any other level connects to Photon at once.
                if (userData.GetNormalizedLevel() != 0)
                {
                    AllowPhotonConnection();
                }
                else
                {
                    userData.NormalizeLevel();
                    currentExpectedResponse = DB_RESPONSE.NORMALIZEDLEVEL;
                    loadingText.text = "Applying new experience and level progress keeping your current progress.";
                }
            }

            //Propagates FB name in case exists
            if (FacebookManager.Instance.IsUserLogged()) {
                if (FacebookManager.Instance.GetFBName() != string.Empty)
                {
                    MultiplayerParams.Instance.SetName(FacebookManager.Instance.GetFBName());

                    if (!_linkedAccount)
                    {
                        UpdateLogingMessage("Linking account to Facebook...");
                        DataBaseManager.Instance.InsertFacebookUser(MultiplayerParams.Instance.GetUserIndex().ToString(), FacebookManager.Instance.GetFBId());
                    }
                }
            }
        }


        else if (currentExpectedResponse == DB_RESPONSE.OPPDATA)
        {

            MultiplayerParams.Instance.SetOpponent(userData);
            ProfilePicMatchAnimator.StopAnimation();
            oppName.text = MultiplayerParams.Instance.opponent.GetName();
            loadingGameText.SetActive(true);
            ReadyToLoadLevel();
           

        }
        
        
    }

    /// <summary>
    /// Builds a new profile from the given id with local data loaded into it, takes the Facebook
    /// name when logged in, and asks the database to create it. The expected response becomes
    /// USERDATA, so a failure lands in the first branch of GetUserDataFailed again.
    /// </summary>
    internal void CreateUserID(string text)
    {
        UserData user = new UserData(text);
        user.LoadUserFromLocal();

        MultiplayerParams.Instance.SetUser(user);

        if (FacebookManager.Instance.IsUserLogged())
        {
            user.name = FacebookManager.Instance.GetFBName();
            MultiplayerParams.Instance.SetUser(user);
        }

        DataBaseManager.Instance.CreateUserData(user);
        currentExpectedResponse = DB_RESPONSE.USERDATA;
    }
    
    internal void AllowPhotonConnection()
    {
        // Photon authentication uses the Facebook id when logged in, and is cleared for guests,
        // before connecting.
        if (FacebookManager.Instance.IsUserLogged())
            PhotonConnection.Instance.SetAuthId(FacebookManager.Instance.GetFBId());
        else
            PhotonConnection.Instance.ClearAuth();

        PhotonConnection.Instance.Connect();
    }

    internal void ReadyToLoadLevel()
    {
        // Waits two seconds before the scene load so the opponent's name and picture stay on
        // screen.
        StartCoroutine(EsperarPorLaCara(2.0f));

    }

    #region BUTTONS

    /// <summary>
    /// Called with the database index of the joined opponent. Cancelling is disabled from here,
    /// coins for the match are removed, and the opponent's record is requested with OPPDATA
    /// expected, so SetUserData or GetUserDataFailed handle it as opponent data.
    /// </summary>
    internal void JoinedBy(int index)
    {
        cancelMatchingButton.SetActive(false);
        ProfilePicMatchAnimator.SlowAnimation();
        FacebookManager.Instance.LogEvent("Matched");
        MultiplayerParams.Instance.RemoveCoins();

        currentExpectedResponse = DB_RESPONSE.OPPDATA;

        DataBaseManager.Instance.GetUserData(index.ToString());
    }

    public void MultiplayerButton()
    {

        //If has been logged before
        if (PlayerPrefs.HasKey("IsUserLogged"))
        {
            if (PhotonConnection.Instance != null)
            {
                if (PhotonConnection.Instance.IsConnected() && PlayerPrefs.GetInt("IsUserLogged") == 1)
                {
                    currentState = SCREEN_STATE.SELECTING_MODE;

                    if (FacebookManager.Instance.IsUserLogged())
                    {
                        appInvite.SetActive(true);
                        friendViewButton.GetComponent<Button>().interactable = true;
                        friendViewButton.GetComponentInChildren<Text>().color = new Color(1f, 1f, 1f, 1f);
                    }
                    else
                    {
                        appInvite.SetActive(false);
                        friendViewButton.GetComponent<Button>().interactable = false;
                        friendViewButton.GetComponentInChildren<Text>().color = new Color(1f, 1f, 1f, 0.25f);

                    }

                    UpdateScreen();
                }
                else
                {
                    currentState = SCREEN_STATE.NOT_LOGGED;
                    UpdateScreen();
                }
            }
        }
        else
        {
            // Without the key, an existing account is looked up by the device identifier, and the
            // 60 second login timeout in Update starts.
            currentState = SCREEN_STATE.LOGGING;
            loadingText.text = "Checking existing linked accounts...";
            elapsedLoggingTime = 0;
            DataBaseManager.Instance.GetUserID(SystemInfo.deviceUniqueIdentifier);
            currentExpectedResponse = DB_RESPONSE.USERID;
            UpdateScreen();

        }

        
    }

    public void GuestButton()
    {

        currentState = SCREEN_STATE.LOGGING;
        elapsedLoggingTime = 0;
        UpdateScreen();


        // Guests are looked up by device identifier; a player logged in to Facebook is first
        // looked up by Facebook id, and GetUserDataFailed falls back to the device identifier if
        // that fails.
        if (!FacebookManager.Instance.IsUserLogged())
        {
            loadingText.text = "Logging in as guest...";
            DataBaseManager.Instance.GetUserID(SystemInfo.deviceUniqueIdentifier);
            currentExpectedResponse = DB_RESPONSE.USERID;
            appInvite.SetActive(false);
            friendViewButton.GetComponent<Button>().interactable = false;
            friendViewButton.GetComponentInChildren<Text>().color = new Color(1f, 1f, 1f, 0.25f);
        }
        else
        {
            loadingText.text = "Trying to find previously registered account...";
            DataBaseManager.Instance.GetFacebookUserID(FacebookManager.Instance.GetFBId());
            currentExpectedResponse = DB_RESPONSE.FB_USERID;
        }

        // LoggedType is set to 1 only for a guest login.
        if (!FacebookManager.Instance.IsUserLogged())
            DataSaveManager.LoggedType = 1;

    }

    

    /// <summary>
    /// Shows the loading screen and starts the Facebook login; the friend button is enabled at
    /// once, before the login result is known.
    /// </summary>
    public void FacebookButton()
    {
        currentState = SCREEN_STATE.LOGGING;
        loadingText.text = "Logging with Facebook...";
        elapsedLoggingTime = 0;
        appInvite.SetActive(true);
        friendViewButton.GetComponent<Button>().interactable = true;
        friendViewButton.GetComponentInChildren<Text>().color = new Color(1f, 1f, 1f, 1f);

        UpdateScreen();

        FacebookManager.Instance.FacebookLogin();

    }

    public void FacebookShare()
    {
        FacebookManager.Instance.AppInvite();
    }

    public void BackButton()
    {

        // Each state goes back one step: views off mode selection return to it, the friend profile
        // returns to the friend list, login screens step toward the main screen, and the main
        // screen stays as it is.
        switch (currentState)
        {
            case SCREEN_STATE.MAIN_SCREEN:
                break;
            case SCREEN_STATE.NOT_LOGGED:
                currentState = SCREEN_STATE.MAIN_SCREEN;
                break;
            case SCREEN_STATE.LOGGING:
                currentState = SCREEN_STATE.NOT_LOGGED;
                break;
            case SCREEN_STATE.SELECTING_MODE:
                currentState = SCREEN_STATE.MAIN_SCREEN;
                break;
            case SCREEN_STATE.MATCHING:
                currentState = SCREEN_STATE.SELECTING_MODE;
                break;
            case SCREEN_STATE.PROFILEVIEW:
                currentState = SCREEN_STATE.SELECTING_MODE;
                break;
            case SCREEN_STATE.STOREVIEW:
                currentState = SCREEN_STATE.SELECTING_MODE;
                break;
            case SCREEN_STATE.FRIENDLISTVIEW:
                currentState = SCREEN_STATE.SELECTING_MODE;
                break;
            case SCREEN_STATE.FRIENDPROFILEVIEW:
                currentState = SCREEN_STATE.FRIENDLISTVIEW;
                break;
            default:
                break;
        }

        UpdateScreen();
    }

    private void LoadPlayerPanel()
    {
    }

    /// <summary>
    /// BackButton runs first, so logging out from mode selection lands on the main screen before
    /// the friend list is cleared and Photon and Facebook are logged out.
    /// </summary>
    public void LogOutButton()
    {
        BackButton();
        frUI.CleanFriends();
        PhotonConnection.Instance.Disconnect();
        FacebookManager.Instance.FBLogOut();
    }

    internal void UpdateLogingMessage(string message)
    {
        loadingText.text = message;
    }

    #endregion

    #region MATCHING

    private void Update()
    {
        switch (currentState)
        {
            // The login times out after 60 seconds without reaching mode selection or an error,
            // and the login screen returns with an error.
            case SCREEN_STATE.LOGGING:

                elapsedLoggingTime += Time.deltaTime;
                if (elapsedLoggingTime >= 60.0f)
                {
                    currentState = SCREEN_STATE.NOT_LOGGED;
                    errorPanel.SetActive(true);
                    errorText.text = "COULDN'T REACH SERVERS";
                    UpdateScreen();
                }
                
                break;

            case SCREEN_STATE.MATCHING:
                
                // Every 5 seconds of matching, a new attempt for the selected mode is made if no
                // room has been joined; once in a room the timer keeps running but nothing is
                // retried.
                elapsedMatchingTime += Time.deltaTime;
                if (elapsedMatchingTime >= 5.0f)
                {
                    elapsedMatchingTime = 0;
                    if (!PhotonNetwork.inRoom)
                    {
                        PhotonConnection.Instance.TryPlayMode((int)selected_mode);
                    }

                    Debug.Log(PhotonNetwork.inRoom);
                }
                break;

            case SCREEN_STATE.SELECTING_MODE:
                
                // Refreshes the online player count every 5 seconds while the mode screen is open.
                elapsedLoggedTime += Time.deltaTime;
                if(elapsedLoggedTime >= 5.0f)
                {
                    elapsedLoggedTime = 0;
                    int users = PhotonConnection.Instance.GetUsers();
                    countText.text = users.ToString();

                }

                break;

            case SCREEN_STATE.FRIENDLISTVIEW:

                // Compares against Time.time rather than a running timer, so a refresh from
                // FriendListUpdated also postpones this one.
                if (Time.time - _lastFriendUpdateTime >= 60.0f)
                {
                    FacebookManager.Instance.FillFriendList();
                    _lastFriendUpdateTime = Time.time;
                }

                break;

            default:
                break;
        }
    }

    

    internal void UserLinkedToFB()
    {
        _linkedAccount = true;
    }

    /// <summary>
    /// Handles a failed user lookup by the request it belonged to; a failure while USERID or
    /// NORMALIZEDLEVEL is expected changes nothing here.
    /// </summary>
    internal void GetUserDataFailed()
    {

        // A user id with no profile behind it: the stored login flag is cleared to 0 and a new
        // profile is created from the device identifier.
        if (currentExpectedResponse == DB_RESPONSE.USERDATA)
        {
            UpdateLogingMessage("User existed in Database but no profile found, creating new profile...");
            PlayerPrefs.SetInt("IsUserLogged", 0);

            CreateUserID(SystemInfo.deviceUniqueIdentifier);
           
        }
        else if (currentExpectedResponse == DB_RESPONSE.FB_USERID)
        {
            DataBaseManager.Instance.GetUserID(SystemInfo.deviceUniqueIdentifier);
            currentExpectedResponse = DB_RESPONSE.USERID;
        }
        else if (currentExpectedResponse == DB_RESPONSE.OPPDATA)
        {
            // Failing to load the opponent sends the player back to mode selection with an error.
            currentState = SCREEN_STATE.SELECTING_MODE;
            errorPanel.SetActive(true);
            errorText.text = "There was an error retrieving opponent data. Please try again";
            UpdateScreen();
        }
    }

    /// <summary>
    /// When the Facebook id is known, the account counts as linked and USERID is expected next.
    /// When it is not, the current user index is fetched with FB_USERID expected, and SetUserData
    /// then takes the linking branch for it.
    /// </summary>
    internal void FBIdFound(bool found)
    {
        if (found)
        {
            _linkedAccount = true;
            currentExpectedResponse = DB_RESPONSE.USERID;
        }
        else
        {    
            currentExpectedResponse = DB_RESPONSE.FB_USERID;
            DataBaseManager.Instance.GetUserData(MultiplayerParams.Instance.GetUserIndex().ToString());
        }
    }

    /// <summary>
    /// Runs after normalization: a Facebook player not yet linked is linked first, otherwise Photon
    /// connects. The linking branch does not connect here.
    /// </summary>
    internal void UserNormalizedInDB()
    {
        if (FacebookManager.Instance.IsUserLogged() && !_linkedAccount)
        {
            UpdateLogingMessage("Linking account to Facebook...");
            DataBaseManager.Instance.InsertFacebookUser(MultiplayerParams.Instance.GetUserIndex().ToString(), FacebookManager.Instance.GetFBId());
        }
        else
        {
            AllowPhotonConnection();
        }
    }

    public void ModeSelected(int mode)
    {
        // Only 0 and 1 change selected_mode; any other value keeps the previous mode, while
        // TryPlayMode below still receives the raw value.
        switch (mode)
        {
            case 0:
                selected_mode = MP_MODES.COPA1;
                break;
            case 1:
                selected_mode = MP_MODES.COPA2;
                break;
            default:
                break;
        }

        MultiplayerParams.Instance.SaveMPParameters(selected_mode);

        // Matching only starts when the player has at least coinsFee coins; the coins themselves
        // are removed in JoinedBy.
        if (MultiplayerParams.Instance.GetCoins() >= MultiplayerParams.Instance.coinsFee)
        {
            PhotonConnection.Instance.TryPlayMode(mode);
            FindOpponent();
        }
        else
        {
            errorPanel.SetActive(true);
            errorText.text = "YOU DON'T HAVE ENOUGH COINS (100 minimum)";
        }
    }

    internal void StartMatchingTime()
    {
        _matching = true;
    }

    IEnumerator EsperarPorLaCara(float seconds)
    {
        // With automaticallySyncScene on, Photon loads the master client's scene on the other
        // clients too, so only the master calls LoadLevel after the delay.
        PhotonNetwork.automaticallySyncScene = true;
        yield return new WaitForSeconds(seconds);


        if (PhotonNetwork.isMasterClient)
        {
            PhotonNetwork.LoadLevel("MultiPlayerScene");
        }

    }
    


    private void FindOpponent()
    {
        // Restarts the matchmaking timer so the first retry in Update comes 5 seconds after this
        // attempt.
        currentState = SCREEN_STATE.MATCHING;
        elapsedMatchingTime = 0;
        FacebookManager.Instance.LogEvent("Matching");
        userName.text = MultiplayerParams.Instance.GetName();
        UpdateScreen();
    }

    public void PhotonConnectionResponse(bool connected)
    {
        // Outside mode selection and matching, this response ends a login: success opens mode
        // selection, fills the user count and name and sets IsUserLogged to 1; failure returns to
        // the login screen with an error.
        if (currentState != SCREEN_STATE.SELECTING_MODE && currentState != SCREEN_STATE.MATCHING)
        {
            if (connected)
            {
                currentState = SCREEN_STATE.SELECTING_MODE;


                LoadPlayerPanel();

                countText.text = PhotonConnection.Instance.GetUsers().ToString();

                PhotonConnection.Instance.SetUsername(MultiplayerParams.Instance.GetUserIndex().ToString());
                nameInput.text = MultiplayerParams.Instance.GetName();
                PlayerPrefs.SetInt("IsUserLogged", 1);
            }
            else
            {
                currentState = SCREEN_STATE.NOT_LOGGED;
                errorPanel.SetActive(true);
                errorText.text = "COULDN'T REACH SERVERS";
                UpdateScreen();
            }
        }
        else if (!connected)
        {
            currentState = SCREEN_STATE.NOT_LOGGED;
        }
        else if (connected && currentState == SCREEN_STATE.MATCHING)
        {
            PhotonConnection.Instance.TryPlayMode((int)selected_mode);
        }


        UpdateScreen();
    }
    #endregion

    #region CANCEL BUTTON
    public void CancelButton()
    {
        // With no room joined, or as master of the room, matching can only be cancelled while no
        // other player has joined; once someone has joined, this branch still matches and nothing
        // happens. A player in someone else's room falls through to the last branch and leaves.
        if ( !PhotonNetwork.isNonMasterClientInRoom && currentState == SCREEN_STATE.MATCHING)
        {
            if ( PhotonNetwork.otherPlayers.Length == 0)
            {
                PhotonNetwork.LeaveRoom();
                ProfilePicMatchAnimator.StopAnimation();
                currentState = SCREEN_STATE.SELECTING_MODE;
                UpdateScreen();
            }
        }
        else if (currentState == SCREEN_STATE.LOGGING)
        {
            currentState = SCREEN_STATE.NOT_LOGGED;
            UpdateScreen();
        }
        else if (currentState == SCREEN_STATE.MATCHING)
        {
            PhotonNetwork.LeaveRoom();
            ProfilePicMatchAnimator.StopAnimation();
            currentState = SCREEN_STATE.SELECTING_MODE;
            UpdateScreen();
        }

    }

    #endregion

    internal void HandleDisconnection()
    {
        // Only shows the error when away from the main screen, so a disconnect at the main screen
        // stays silent.
        if (currentState != SCREEN_STATE.MAIN_SCREEN)
        {
            currentState = SCREEN_STATE.MAIN_SCREEN;
            errorText.text = "YOU HAVE BEEN DISCONNECTED\nFROM THE SERVERS";
            errorPanel.SetActive(true);
            UpdateScreen();
        }
    }

    public void PromptError(string text)
    {
        errorPanel.SetActive(true);
        errorText.text = text;
    }

    public void OkButton()
    {
        errorPanel.SetActive(false);
    }

    #region VIEWS

    public void ProfileViewButton()
    {
        if ( currentState == SCREEN_STATE.SELECTING_MODE)
        {
            currentState = SCREEN_STATE.PROFILEVIEW;
            UpdateScreen();
        }
    }

    public void StoreViewButton()
    {
        if (currentState == SCREEN_STATE.SELECTING_MODE)
        {
            currentState = SCREEN_STATE.STOREVIEW;
            UpdateScreen();
        }
    }

    #endregion

    #region INPUT FIELD

    public void EditNameButton()
    {
        nameInput.ActivateInputField();
    }

    /// <summary>
    /// Saves a new name only when it is 3 to 15 characters long, contains no single quote,
    /// backslash or forward slash, and differs from the current name; otherwise the input is
    /// ignored without feedback. For example, "Al" is too short and "Player/1" is refused.
    /// </summary>
    public void CheckInputText()
    {
        if (nameInput.text.Length > 2)
        {
            if ( !nameInput.text.Contains("'") && !nameInput.text.Contains(@"\") && !nameInput.text.Contains(@"/"))
            {

                if (nameInput.text.Length <= 15)
                {
                    if (nameInput.text != MultiplayerParams.Instance.GetName())
                    {
                        MultiplayerParams.Instance.SetName(nameInput.text);
                        DataBaseManager.Instance.UpdateName(MultiplayerParams.Instance.GetUserIndex(), nameInput.text);
                    }
                }
            }
        }
    }

    public void FacebookPicLoaded( bool hasLoaded)
    {
    }

    public void FacebokNameLoaded( string name)
    {
        userName.text = name;
    }

    #endregion

    public void GetFacebookPicture(string url)
    {
        StartCoroutine(GetPictureCR(url));
    }

    /// <summary>
    /// On success the loaded texture becomes the opponent's picture and the animation stops; on an
    /// error the opponent is marked as not logged in with Facebook. The request is disposed in both
    /// cases.
    /// </summary>
    IEnumerator GetPictureCR(string url)
    {
        WWW www = new WWW(url);
        yield return www;

        if (www.error == null)
        {
            ProfilePicMatchAnimator.StopAnimation();
            oppPic.sprite = TextureToSprite.ToSprite(www.texture);
        }else
        {
            MultiplayerParams.Instance._opponentIsLoggedWithFB = false;
        }
        www.Dispose();
    }


    /// <summary>
    /// Requests a new friend list as the view opens.
    /// </summary>
    public void ShowFriends()
    {
        currentState = SCREEN_STATE.FRIENDLISTVIEW;
        UpdateScreen();
        FacebookManager.Instance.FillFriendList();
        frUI.ShowFriendList();
    }

    /// <summary>
    /// The index is passed on to the friend UI unchanged.
    /// </summary>
    internal void ShowFullFriendProfile(int index)
    {
        currentState = SCREEN_STATE.FRIENDPROFILEVIEW;
        UpdateScreen();
        frUI.ShowFriendProfile(index);
    }

    public void AppInvite()
    {
        FacebookManager.Instance.AppInvite();
    }

}
