/*
 * Fronts the PlayFab client service for a Unity game as one persistent component. It handles
 * login, statistics, leaderboards, public player data, Facebook linking, Photon tokens and the
 * registering and finding of game lobbies. Each request method sets _isBusy, records the request
 * kind in CurrentRequest and calls either PlayFabManager or PlayFabClientAPI. The matching private
 * callback clears _isBusy, converts the result to plain types, raises one of the static events and
 * sets CurrentRequest back to NONE. HandlePlayFabError is the shared failure path and branches on
 * CurrentRequest, so the kind must be set before the call goes out. Only one request kind is
 * tracked at a time, and Update polls the friends and matchmaker helpers every frame.
 */
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public partial class PlayFabHandler : MonoBehaviour
{
    /// <summary>
    /// The events are static so listeners can subscribe without holding the instance. Every raise
    /// below is guarded by a null check, because an event with no subscribers is a null delegate.
    /// </summary>
    public static event Action<string, bool> onLoginEvent;
    public static event Action<uint> onGetVersions;
    public static event Action<int> onGetStatisticValue;
    public static event Action<bool> onPlayerStatisticUpdated;
    public static event Action<List<PlayFabStructs.LeaderboardInfo>> onGetLeaderboard;
    public static event Action<string> onNameUpdated;
    public static event Action<Dictionary<string, string>> onGetTitleData;
    public static event Action<PlayFabErrorCode> onPlayFabError;
    public static event Action<bool> onFacebookAccountLinked;
    public static event Action<string> onPhotonAuth;
    public static event Action<string> onRegisterGame;
    public static event Action<bool> onGameValidated;
    public static event Action<List<PlayFabFacebookFriend>> onFriendsListReceived;
    public static event Action<List<RankedGameInfo>> onGetCurrentGames;
    public static event Action<List<FriendGameInfo>> onGetFriendGames;
    public static event Action<Dictionary<string, string>> onPlayerDataReceived;
    public static event Action<int> onPlayerEloReceived;

    /// <summary>
    /// Passed to PlayFabManager.Init in Awake. Being a public field on a MonoBehaviour, Unity
    /// serializes it, so it is normally set in the inspector.
    /// </summary>
    public string titleId;

    /// <summary>
    /// Created in Awake and used unguarded by Update and by OnSceneLoaded's non-Home branch, so it
    /// must exist before the first frame.
    /// </summary>
    internal PlayFabFriends friends;
    internal PlayFabMatchmaker matchmaker;

    /// <summary>
    /// Set by the first Awake and never cleared; any later copy of this component destroys its own
    /// GameObject.
    /// </summary>
    static PlayFabHandler instance;
    /// <summary>
    /// previous_request is written only by the CurrentRequest setter, and is read only by the error
    /// logging in HandlePlayFabError.
    /// </summary>
    PLAYFABREQUEST current_request;
    PLAYFABREQUEST previous_request;
    PLAYFABSTATE current_state;
    /// <summary>
    /// Becomes true when a request is issued and false in whichever callback or error handler
    /// answers. LinkDeviceUnlinkFacebookProcess waits on it between steps.
    /// </summary>
    bool _isBusy;
    string userName;
    string currentUserId;
    string currentPhotonToken;

    public static PlayFabHandler Instance
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// The setter shifts the old value into previous_request on every assignment, including the
    /// resets to NONE. For example, a finished login leaves current NONE and previous LOGIN. A
    /// following GetLeaderboard then leaves current GET_LEADERBOARD and previous NONE. So an error
    /// usually logs NONE as the previous request, unless two requests overlapped.
    /// </summary>
    PLAYFABREQUEST CurrentRequest
    {
        get
        {
            return current_request;
        }
        set
        {
            previous_request = current_request;

            current_request = value;
        }
    }

    /// <summary>
    /// Singleton setup: the first instance keeps itself across scene loads with DontDestroyOnLoad,
    /// and any later instance is destroyed. Only the surviving instance wires callbacks, so each
    /// handler is attached once.
    /// </summary>
    void Awake()
    {
        if (instance == null)
        {
            _isBusy = false;

            instance = this;
            DontDestroyOnLoad(gameObject);

            friends = new PlayFabFriends();
            // Friend-game pooling starts off and is switched on only when OnSceneLoaded sees the
            // Home scene.
            friends.SetPoolState(false);

            CurrentRequest = PLAYFABREQUEST.NONE;

            // Callbacks are attached before PlayFabManager.Init, so anything Init raises already
            // has a handler.
            SetManagerCallbacks();

            instance = this;

            matchmaker = new PlayFabMatchmaker();

            PlayFabManager.Init(titleId);

            current_state = PLAYFABSTATE.LOGGED_OUT;

            // OnSceneLoaded runs for every scene load while this object lives, and it resets
            // CurrentRequest each time.
            SceneManager.sceneLoaded += OnSceneLoaded;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }

    }

    /// <summary>
    /// Routes every PlayFabManager result event, plus the Facebook login result, to the private
    /// handlers below. Those handlers are the only places that clear _isBusy for requests sent
    /// through PlayFabManager.
    /// </summary>
    private void SetManagerCallbacks()
    {
        // OnResponseReceived clears _isBusy and CurrentRequest for any response the manager
        // reports through this event, including those from calls such as LinkDevice that set no
        // request kind.
        PlayFabManager.onResponseReceived += OnResponseReceived;
        PlayFabManager.onPlayFabError += HandlePlayFabError;
        PlayFabManager.onLoginSuccess += OnLoginSuccess;
        PlayFabManager.onGetStatisticVersion += OnGetStatisticVersion;
        PlayFabManager.onGetPlayerStatistics += OnGetPlayerStatistics;
        PlayFabManager.onPlayerStatisticUpdated += OnPlayerStatisticUpdated;
        PlayFabManager.onGetLeaderboard += OnGetLeaderboard;
        PlayFabManager.onNameUpdated += OnNameUpdated;
        PlayFabManager.onGetTitleData += OnGetTitleData;
        PlayFabManager.onFacebookAccountLinked += OnFacebookAccountLinked;
        PlayFabManager.onPhotonAuth += OnPhotonAuth;
        PlayFabManager.onGetCurrentGames += OnGetCurrentGames;
        PlayFabManager.onGetPlayerData += OnGetPlayerData;
        PlayFabManager.onGetPlayFabIdFromFacebook += OnGetPlayFabIdFromFacebook;

        FacebookManager.onFacebookLogin += OnFacebookLogin;

    }

    /// <summary>
    /// Called only from OnMatchmakeResult. It does not set CurrentRequest, and OnMatchmakeResult
    /// resets it to NONE right after this call. A failure here therefore falls into the default
    /// branch of HandlePlayFabError. The outcome arrives in OnTicketRedeemed.
    /// </summary>
    void RedeemMatchmakerTicket(string lobbyId, string ticket)
    {
        PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest
        {
            FunctionName = "redeemMatchmakerTicket",
            GeneratePlayStreamEvent = true,
            FunctionParameter = new { Ticket = ticket, Lobby = lobbyId }
        }, OnTicketRedeemed, HandlePlayFabError);
    }



    //----------USER MANAGEMENT FUNCTIONS----------//

    public void PlayFabLogin(string customId = "")
    {
        // Already logged in is a no-op that leaves _isBusy untouched, so a caller waiting on
        // IsBusy is not blocked. Every login goes through the Android device ID.
        if (current_state == PLAYFABSTATE.LOGGED_IN)
        {
            return;
        }

        _isBusy = true;

        CurrentRequest = PLAYFABREQUEST.LOGIN;

        PlayFabManager.LoginWithAndroidDeviceID();
    }

    /// <summary>
    /// Neither device method sets CurrentRequest, so any error takes the default branch of
    /// HandlePlayFabError. _isBusy stays true until some handler clears it.
    /// </summary>
    public void UnlinkDevice()
    {
        _isBusy = true;

        PlayFabManager.UnlinkAndroidDevice();

    }

    public void LinkDevice()
    {
        _isBusy = true;

        PlayFabManager.LinkAndroidDevice();
    }

    //Relog the account asociated with this facebook account
    public void LoginWithFacebook(string facebookToken, bool createAccount = false)
    {
        // A failure is handled under LOGIN_FACEBOOK, which forces the state to LOGGED_OUT and
        // checks for an already-claimed Facebook account.
        _isBusy = true;

        CurrentRequest = PLAYFABREQUEST.LOGIN_FACEBOOK;

        PlayFabManager.LoginWithFacebook(facebookToken, createAccount);
    }

    //Use a cloud script function for deleting the user from the database
    public void DeleteUser(string playfabId)
    {
        // No request kind is recorded. OnDeletedUser only clears _isBusy and CurrentRequest, and
        // it discards the script's result.
        _isBusy = true;

        Debug.Log("Deleting user " + playfabId);

        PlayFabClientAPI.ExecuteCloudScript(
          new ExecuteCloudScriptRequest
          {
              FunctionName = "deleteUser",
              FunctionParameter = new { PlayfabID = playfabId, TitleID = PlayFabSettings.TitleId },
              GeneratePlayStreamEvent = true
          },
          OnDeletedUser, HandlePlayFabError);
    }

    /// <summary>
    /// OnGetStatisticVersion reports the Version of the last entry in the returned list.
    /// </summary>
    public void GetStatisticVersion(string statisticName)
    {
        _isBusy = true;

        CurrentRequest = PLAYFABREQUEST.GET_STATISTIC_VERSION;

        PlayFabManager.GetStatisticVersion(statisticName);
    }

    /// <summary>
    /// OnGetPlayerStatistics raises onGetStatisticValue only if CurrentRequest still equals
    /// GET_PLAYER_STATISTIC_VALUE when the reply arrives. If another request is started in between,
    /// that value is dropped.
    /// </summary>
    public void GetPlayerStatisticValue(string statisticName)
    {
        _isBusy = true;

        CurrentRequest = PLAYFABREQUEST.GET_PLAYER_STATISTIC_VALUE;

        PlayFabManager.GetPlayerStatistics(new string[] { statisticName });
    }

    public void UpdatePlayerStatistic(string statisticName, int value)
    {
        _isBusy = true;

        CurrentRequest = PLAYFABREQUEST.UPDATE_STATISTIC;

        PlayFabManager.UpdatePlayerStatistic(statisticName, value);
    }

    public void GetLeaderboard(string statisticName)
    {
        _isBusy = true;

        CurrentRequest = PLAYFABREQUEST.GET_LEADERBOARD;

        // The same fixed arguments 0, 100 and false are sent for every statistic name.
        PlayFabManager.GetLeaderboard(statisticName, 0, 100, false);
    }

    public void UpdatePlayerName(string newName)
    {
        // An unchanged name sends nothing. userName is assigned before the server replies, so
        // GetName returns the new name at once. HandlePlayFabError does not change it.
        if (userName != newName)
        {
            _isBusy = true;

            Debug.Log("Updating player name to " + newName);

            userName = newName;

            CurrentRequest = PLAYFABREQUEST.UPDATE_NAME;

            PlayFabManager.UpdatePlayerName(newName);
        }
    }

    public void GetTitleData(string key)
    {
        _isBusy = true;

        CurrentRequest = PLAYFABREQUEST.GET_TITLE_DATA;

        PlayFabManager.GetTitleData(key);
    }

    public PLAYFABSTATE GetState()
    {
        return current_state;
    }

    public string GetName()
    {
        return userName;
    }

    /// <summary>
    /// OnFacebookLogin uses this to choose between linking Facebook to the current account and
    /// logging in with Facebook.
    /// </summary>
    public bool IsUserLogged()
    {
        return current_state == PLAYFABSTATE.LOGGED_IN;
    }

    /// <summary>
    /// If the Facebook account already belongs to another player, HandlePlayFabError (LINK_FACEBOOK
    /// case) looks up that player and reports false. AccountAlreadyLinked is reported as true.
    /// </summary>
    public void LinkFacebook(string accessToken, bool forceLink = false)
    {
        _isBusy = true;

        CurrentRequest = PLAYFABREQUEST.LINK_FACEBOOK;

        PlayFabManager.LinkFacebookAccount(accessToken, forceLink);
    }

    internal void UnlinkFacebook()
    {
        _isBusy = true;

        CurrentRequest = PLAYFABREQUEST.UNLINK_FACEBOOK;

        PlayFabManager.UnlinkFacebookAccount();
    }

    /// <summary>
    /// OnPhotonAuth stores the returned token in currentPhotonToken before raising onPhotonAuth.
    /// </summary>
    public void GetPhotonAuthenticationToken(string appid)
    {
        _isBusy = true;

        CurrentRequest = PLAYFABREQUEST.GET_PHOTON_AUTH;

        PlayFabManager.GetPhotonAuthToken(appid);
    }

    //Registers the game session on PlayFab's server so other users can find and join it

    public void RegisterGameFromServer(string address, Region gameRegion, bool friendGame = false, string friendID = "")
    {
        // The address is expected to end in a separator and a four-digit port. For "host:5055"
        // (length 9), Substring(0, 4) gives "host" and Substring(5) gives "5055". A different port
        // length splits wrongly, and a string shorter than five characters throws
        // ArgumentOutOfRangeException.
        string adr_without_port = address.Substring(0, address.Length - 5);

        string port = address.Substring(address.Length - 4);

        object functionParams;

        // Ranked games pick their lobby from the online mode: a mode above 2 gives "Ranked3Goals",
        // otherwise "Ranked2Goals". The RANK tag set here is what OnGetCurrentGames requires
        // before it lists a game.
        if (friendGame == false)
        {
            functionParams = new
            {
                LobbyID = MultiplayerParams.Instance.GetOnlineMode() > 2 ? "Ranked3Goals" : "Ranked2Goals",
                Region = gameRegion,
                Address = adr_without_port,
                Port = port,
                RankName = "RANK",
                Rank = matchmaker.GetRank()
            };
        }
        else
        {
            // Friend games use the region as the lobby ID. They carry the ExpectedFriend and Mode
            // tags that OnFriendGamesReceived reads back. Mode is stored as the online mode plus
            // one, so mode 2 is stored as 3.
            functionParams = new
            {
                LobbyID = gameRegion,
                Address = adr_without_port,
                Port = port,
                FriendTagName = "ExpectedFriend",
                ExpectedFriend = friendID,
                ModeTagName = "Mode",
                Mode = MultiplayerParams.Instance.GetOnlineMode() + 1
            };
        }

        _isBusy = true;

        // No request kind is set. OnRegisterGame passes the registered LobbyId to onRegisterGame,
        // or "ERROR" if the script reported an error.
        PlayFabClientAPI.ExecuteCloudScript(
            new ExecuteCloudScriptRequest
            {
                FunctionName = "registerGame",
                GeneratePlayStreamEvent = true,
                    
                FunctionParameter = functionParams
            },
            OnRegisterGame, HandlePlayFabError);
    }
    //Gets friend list to update the facebook friends list
    internal void GetFriends()
    {
        // The profile constraints ask for linked accounts, display names and last login.
        // OnFriendsListReceived needs all three to build Facebook friend entries.
        CurrentRequest = PLAYFABREQUEST.FRIENDS_LIST;

        _isBusy = true;

        PlayFabClientAPI.GetFriendsList(new GetFriendsListRequest()
        {
            IncludeFacebookFriends = true,
            ProfileConstraints = new PlayerProfileViewConstraints()
            {
                ShowLinkedAccounts = true,
                ShowDisplayName = true,
                ShowLastLogin = true,
            }
        },
        OnFriendsListReceived, HandlePlayFabError);
    }

    public void DeregisterGameFromServer(string lobby)
    {
        _isBusy = true;

        // Deregistering, SetRoomState and DeleteUser share OnDeletedUser as their completion. It
        // only clears state, so listeners learn of a failure only through HandlePlayFabError.
        PlayFabClientAPI.ExecuteCloudScript(
          new ExecuteCloudScriptRequest
          {
              FunctionName = "deregisterGame",
              GeneratePlayStreamEvent = true,
              FunctionParameter = new { LobbyID = lobby }
          },
          OnDeletedUser, HandlePlayFabError);
    }

    public void SetRoomState(string lobbyId, bool isOpen)
    {
        _isBusy = true;

        PlayFabClientAPI.ExecuteCloudScript(
            new ExecuteCloudScriptRequest
            {
                FunctionName = "setGameServerInstanceState",
                FunctionParameter = new { LobbyID = lobbyId, State = isOpen ? GameInstanceState.Open : GameInstanceState.Closed},
                GeneratePlayStreamEvent = true,
        },
            OnDeletedUser, HandlePlayFabError);
    }

    public void GetCurrentGames(string gameMode)
    {
        // The match type is set to RANKED before the query. OnGetCurrentGames keeps only Open
        // games that carry a RANK tag.
        if (matchmaker != null)
            matchmaker.SetMatchType(MATCHTYPES.RANKED);

        CurrentRequest = PLAYFABREQUEST.GET_GAMES;

        _isBusy = true;

        PlayFabManager.GetCurrentGames(gameMode);
    }

    public void Matchmake(string lobbyId)
    {
        _isBusy = true;

        CurrentRequest = PLAYFABREQUEST.MATCHMAKE;

        // StartNewIfNoneFound is false, so no server is started. With no ticket, OnMatchmakeResult
        // calls matchmaker.MatchmakeFailed; otherwise it redeems the ticket.
        PlayFabClientAPI.Matchmake(new MatchmakeRequest()
        {
            LobbyId = lobbyId,
            StartNewIfNoneFound = false
        }, OnMatchmakeResult, HandlePlayFabError);
    }

    internal void GetFriendsGames()
    {
        _isBusy = true;

        CurrentRequest = PLAYFABREQUEST.GET_FRIENDS_GAMES;

        // Queries the current Photon region for the "FriendGame" mode. The results arrive in
        // OnFriendGamesReceived.
        PlayFabClientAPI.GetCurrentGames(new CurrentGamesRequest()
        {
            Region = PhotonConnection.Instance.GetRegion(),
            GameMode = "FriendGame",
        },
        OnFriendGamesReceived, HandlePlayFabError);
    }

    internal void UpdatePlayerElo()
    {
        CurrentRequest = PLAYFABREQUEST.UPDATE_USER_DATA;

        Dictionary<string, string> dict = new Dictionary<string, string>();

        // ELO is stored as a string under the public "ELO" key. OnGetPlayerElo parses it back and
        // uses 1000 when it is missing or not numeric.
        dict.Add("ELO", matchmaker.GetElo().ToString());

        _isBusy = true;

        PlayFabManager.UpdatePublicPlayerData(dict);
    }

    internal void UpdatePlayerData()
    {
        CurrentRequest = PLAYFABREQUEST.UPDATE_USER_DATA;

        _isBusy = true;

        // The UpdatePlayer* methods write public player data under the keys "Data", "Levels",
        // "Gear" and "Energy". These are the same keys GetFullPlayerData and
        // OnGetPlayFabIdFromFacebook read back.
        var playerData = new PlayFabData(MultiplayerParams.Instance.localUser);

        PlayFabManager.UpdatePublicPlayerData(new Dictionary<string, string> { { "Data", playerData.ToJson() } });
    }

    internal void UpdatePlayerLevels()
    {
        CurrentRequest = PLAYFABREQUEST.UPDATE_USER_DATA;

        _isBusy = true;

        var levelsData = new PlayFabLevels();

        PlayFabManager.UpdatePublicPlayerData(new Dictionary<string, string> { { "Levels", levelsData.ToJson() } });
    }

    internal void UpdatePlayerGear()
    {
        CurrentRequest = PLAYFABREQUEST.UPDATE_USER_DATA;

        _isBusy = true;

        var gearData = new PlayFabGear();

        // Gear is built from the DataSaveManager unlock collections for uniforms, boots and balls,
        // passed by ref. UpdatePlayerGearCurrency and FullPlayerUpdate repeat the same three
        // calls.
        gearData.SetUniforms(ref DataSaveManager.uniformsUnlocked);
        gearData.SetBoots(ref DataSaveManager.bootsUnlocked);
        gearData.SetBalls(ref DataSaveManager.ballsUnlocked);

        PlayFabManager.UpdatePublicPlayerData(new Dictionary<string, string> { { "Gear", gearData.ToJson() } });
    }

    internal void UpdatePlayerEnergy()
    {
        CurrentRequest = PLAYFABREQUEST.UPDATE_USER_DATA;

        _isBusy = true;

        var energyData = new PlayFabEnergy(DataSaveManager.energy);

        PlayFabManager.UpdatePublicPlayerData(new Dictionary<string, string> { { "Energy", energyData.ToJson() } });
    }

    internal void UpdatePlayerGearCurrency()
    {
        CurrentRequest = PLAYFABREQUEST.UPDATE_USER_DATA;

        _isBusy = true;

        var gearData = new PlayFabGear();

        gearData.SetUniforms(ref DataSaveManager.uniformsUnlocked);
        gearData.SetBoots(ref DataSaveManager.bootsUnlocked);
        gearData.SetBalls(ref DataSaveManager.ballsUnlocked);

        var playerData = new PlayFabData(MultiplayerParams.Instance.localUser);

        // Gear and Data are sent in one UpdatePublicPlayerData call.
        PlayFabManager.UpdatePublicPlayerData(new Dictionary<string, string> { { "Gear", gearData.ToJson() }, { "Data", playerData.ToJson() } });
    }

    internal void FullPlayerUpdate()
    {
        CurrentRequest = PLAYFABREQUEST.UPDATE_USER_DATA;

        _isBusy = true;

        //Get local player data which will be sent over to PlayFab

        var player = MultiplayerParams.Instance.localUser;

        //Override name with the Facebook name if FB is ON

        if (FacebookManager.Instance.IsUserLogged())
        {
            // The Facebook name is written into player before PlayFabData is built from it. When
            // Facebook is logged in, that name is what reaches both the display name and the
            // "Data" entry.
            player.name = FacebookManager.Instance.GetFBName();
        }

        // If the name differs from userName, this sends a second request and sets CurrentRequest
        // to UPDATE_NAME before the data update below. Two requests are then in flight, and
        // whichever answers first clears _isBusy.
        UpdatePlayerName(player.GetName());

        //Populate PlayFab data structures to send to database

        var playerData = new PlayFabData(player);
        var energyData = new PlayFabEnergy(DataSaveManager.energy);
        var levelsData = new PlayFabLevels();
        var gearData = new PlayFabGear();

        gearData.SetUniforms(ref DataSaveManager.uniformsUnlocked);
        gearData.SetBoots(ref DataSaveManager.bootsUnlocked);
        gearData.SetBalls(ref DataSaveManager.ballsUnlocked);


        // All four public keys are written in one UpdatePublicPlayerData call.
        PlayFabManager.UpdatePublicPlayerData(new Dictionary<string, string> { { "Data", playerData.ToJson() }, { "Energy", energyData.ToJson() }, { "Levels", levelsData.ToJson() }, { "Gear", gearData.ToJson() } });

    }

    internal void RefreshGameHeartbeat(string lobby)
    {
        _isBusy = true;

        PlayFabClientAPI.ExecuteCloudScript(
            new ExecuteCloudScriptRequest
            {
                FunctionName = "refreshGameServerInstanceHeartbeat",
                FunctionParameter = new { LobbyID = lobby },
                GeneratePlayStreamEvent = true,
            },
            OnHeartbeatRefresh, HandlePlayFabError);
    }

    public string GetUserId()
    {
        return currentUserId;
    }

    public string GetPhotonToken()
    {
        return currentPhotonToken;
    }

    public void SetPhotonToken(string token)
    {
        currentPhotonToken = token;
    }

    internal void PhotonFriendsUpdated()
    {
        friends.UpdateFriendsFromPhoton();
    }

    public void JoinFriendGame(string friendName, string lobbyID)
    {
        matchmaker.JoinFriendGame(friendName, lobbyID);
    }

    /// <summary>
    /// An empty string reads the local player's own data. Any other value, including null (null is
    /// not equal to String.Empty), sets PlayFabId and reads that player's data. GetFullPlayerData
    /// and GetPlayerData follow the same rule.
    /// </summary>
    internal void GetPlayerElo(string playFabId = "")
    {
        CurrentRequest = PLAYFABREQUEST.GET_USER_DATA;

        GetUserDataRequest request;

        if (playFabId == String.Empty)
        {
            request = new GetUserDataRequest()
            {
                Keys = new List<string> { "ELO" }
            };
        }
        else
        {
            request = new GetUserDataRequest()
            {
                Keys = new List<string> { "ELO" },
                PlayFabId = playFabId
            };
        }

        _isBusy = true;

        PlayFabClientAPI.GetUserData(request, OnGetPlayerElo, HandlePlayFabError);
    }

    internal void GetFullPlayerData(string playFabId = "")
    {
        CurrentRequest = PLAYFABREQUEST.GET_USER_DATA;

        GetUserDataRequest request;

        if (playFabId == String.Empty)
        {
            // The four keys match those written by FullPlayerUpdate. OnGetPlayerData keeps only
            // the entries whose permission is Public.
            request = new GetUserDataRequest()
            {
                Keys = new List<string> { "Data", "Energy", "Levels", "Gear" },
            };
        }
        else
        {
            request = new GetUserDataRequest()
            {
                Keys = new List<string> { "Data", "Energy", "Levels", "Gear" },
                PlayFabId = playFabId
            };
        }

        _isBusy = true;

        PlayFabClientAPI.GetUserData(request, OnGetPlayerData, HandlePlayFabError);
    }

    internal void GetPlayerData(string playFabId = "")
    {
        CurrentRequest = PLAYFABREQUEST.GET_USER_DATA;

        GetUserDataRequest request;

        if (playFabId == String.Empty)
        {
            request = new GetUserDataRequest()
            {
                Keys = new List<string> { "Data" }
            };
        }
        else
        {
            request = new GetUserDataRequest()
            {
                Keys = new List<string> { "Data" },
                PlayFabId = playFabId
            };
        }

        _isBusy = true;

        PlayFabClientAPI.GetUserData(request, OnGetPlayerData, HandlePlayFabError);
    }

    internal void GetPlayerGear()
    {
        CurrentRequest = PLAYFABREQUEST.GET_USER_DATA;

        // The Gear, Energy and Levels getters always read the local player's data and reuse
        // OnGetPlayerData.
        GetUserDataRequest request = new GetUserDataRequest()
        {
            Keys = new List<string> { "Gear" }
        };

        _isBusy = true;

        PlayFabClientAPI.GetUserData(request, OnGetPlayerData, HandlePlayFabError);
    }

    internal void GetPlayerEnergy()
    {
        CurrentRequest = PLAYFABREQUEST.GET_USER_DATA;

        GetUserDataRequest request = new GetUserDataRequest()
        {
            Keys = new List<string> { "Energy" }
        };

        _isBusy = true;

        PlayFabClientAPI.GetUserData(request, OnGetPlayerData, HandlePlayFabError);
    }

    internal void GetPlayerLevels()
    {
        CurrentRequest = PLAYFABREQUEST.GET_USER_DATA;

        GetUserDataRequest request = new GetUserDataRequest()
        {
            Keys = new List<string> { "Levels" }
        };

        _isBusy = true;

        PlayFabClientAPI.GetUserData(request, OnGetPlayerData, HandlePlayFabError);
    }

    internal void PictureReceived(PlayFabFacebookFriend playFabFacebookFriend)
    {
        // The download runs as a coroutine on this persistent component, so a scene change does
        // not stop it.
        StartCoroutine(playFabFacebookFriend.DownloadPicture());
    }

    private void OnLoginSuccess(LoginResult result)
    {
        // The state is set before onLoginEvent is raised, so listeners see IsUserLogged as true.
        // CurrentRequest is reset after the event. If a listener starts a request inside the
        // event, its kind is overwritten with NONE, and an error for it takes the default branch.
        // The same ordering holds in every callback below.
        current_state = PLAYFABSTATE.LOGGED_IN;

        _isBusy = false;

        // Without a profile, userName keeps its previous value. AccountInfo is read
        // unconditionally for the ID.
        if (result.InfoResultPayload.PlayerProfile != null)
        {
            userName = result.InfoResultPayload.PlayerProfile.DisplayName;
        }

        currentUserId = result.InfoResultPayload.AccountInfo.PlayFabId;

        if (onLoginEvent != null)
        {
            onLoginEvent(result.InfoResultPayload.AccountInfo.PlayFabId, true);
        }

        CurrentRequest = PLAYFABREQUEST.NONE;
    }

    private void OnGetStatisticVersion(GetPlayerStatisticVersionsResult result)
    {
        _isBusy = false;

        if (onGetVersions != null)
        {
            // Takes the last entry of StatisticVersions; an empty list throws.
            onGetVersions(result.StatisticVersions[result.StatisticVersions.Count - 1].Version);
        }

        CurrentRequest = PLAYFABREQUEST.NONE;
    }

    private void OnGetPlayerStatistics(GetPlayerStatisticsResult result)
    {
        _isBusy = false;

        if (CurrentRequest == PLAYFABREQUEST.GET_PLAYER_STATISTIC_VALUE)
        {
            Debug.Log(result.Statistics.Count);

            // Empty statistics raise nothing, so a listener waiting for a value gets no call.
            if (result.Statistics.Count > 0 && onGetStatisticValue != null)
            {
                onGetStatisticValue(result.Statistics[result.Statistics.Count - 1].Value);
            }
        }

        CurrentRequest = PLAYFABREQUEST.NONE;
    }

    private void OnPlayerStatisticUpdated(UpdatePlayerStatisticsResult result)
    {
        _isBusy = false;

        if (onPlayerStatisticUpdated != null)
        {
            onPlayerStatisticUpdated(true);
        }

        CurrentRequest = PLAYFABREQUEST.NONE;
    }

    private void OnGetLeaderboard(GetLeaderboardResult result)
    {
        _isBusy = false;

        List<PlayFabStructs.LeaderboardInfo> resultInfo = new List<PlayFabStructs.LeaderboardInfo>();

        for (int idx = 0; idx < result.Leaderboard.Count; idx++)
        {
            resultInfo.Add(new PlayFabStructs.LeaderboardInfo(result.Leaderboard[idx]));
        }

        if (onGetLeaderboard != null)
        {
            onGetLeaderboard(resultInfo);
        }

        CurrentRequest = PLAYFABREQUEST.NONE;
    }

    /// <summary>
    /// Overload for around-player results; it converts entries exactly as the overload above.
    /// </summary>
    private void OnGetLeaderboard(GetLeaderboardAroundPlayerResult result)
    {
        _isBusy = false;

        List<PlayFabStructs.LeaderboardInfo> resultInfo = new List<PlayFabStructs.LeaderboardInfo>();

        for (int idx = 0; idx < result.Leaderboard.Count; idx++)
        {
            resultInfo.Add(new PlayFabStructs.LeaderboardInfo(result.Leaderboard[idx]));
        }

        if (onGetLeaderboard != null)
        {
            onGetLeaderboard(resultInfo);
        }

        CurrentRequest = PLAYFABREQUEST.NONE;
    }

    private void OnNameUpdated(UpdateUserTitleDisplayNameResult result)
    {
        _isBusy = false;

        if (onNameUpdated != null)
        {
            onNameUpdated(result.DisplayName);
        }

        CurrentRequest = PLAYFABREQUEST.NONE;
    }

    private void OnGetTitleData(GetTitleDataResult result)
    {
        _isBusy = false;

        // A null Data set is reported as UnableToConnectToDatabase instead of an empty dictionary.
        if (result.Data != null)
        {
            if (onGetTitleData != null)
            {
                onGetTitleData(result.Data);
            }
        }
        else
        {
            if (onPlayFabError != null)
            {
                onPlayFabError(PlayFabErrorCode.UnableToConnectToDatabase);
            }
        }

        CurrentRequest = PLAYFABREQUEST.NONE;
    }

    private void OnFacebookAccountLinked(LinkFacebookAccountResult result)
    {
        _isBusy = false;

        if (onFacebookAccountLinked != null)
        {
            onFacebookAccountLinked(true);
        }

        CurrentRequest = PLAYFABREQUEST.NONE;
    }

    private void OnPhotonAuth(GetPhotonAuthenticationTokenResult result)
    {
        _isBusy = false;

        currentPhotonToken = result.PhotonCustomAuthenticationToken;

        if (onPhotonAuth != null)
        {
            onPhotonAuth(result.PhotonCustomAuthenticationToken);
        }

        CurrentRequest = PLAYFABREQUEST.NONE;
    }

    /// <summary>
    /// The generic onPlayFabError is raised first, then the handling specific to CurrentRequest.
    /// The three branches for LINK_FACEBOOK, LOGIN_FACEBOOK and default apply the same Facebook
    /// checks. LinkedAccountAlreadyClaimed looks up the account that owns the Facebook ID, then
    /// reports false. AccountAlreadyLinked reports true.
    /// </summary>
    private void HandlePlayFabError(PlayFabError error)
    {
        _isBusy = false;

        Debug.LogError(PlayFabManager.lastRequest);
        Debug.LogError(previous_request);
        Debug.LogError(current_request);
        Debug.LogError(error.GenerateErrorReport());
        Debug.LogError("Error code: " + error.Error);

        if (onPlayFabError != null)
        {
            onPlayFabError(error.Error);
        }

        switch (CurrentRequest)
        {
            case PLAYFABREQUEST.LOGIN:

                current_state = PLAYFABSTATE.LOGGED_OUT;

                if (onLoginEvent != null)
                {
                    // On failure the login event carries the error message in the slot that holds
                    // the PlayFab ID on success.
                    onLoginEvent(error.ErrorMessage, false);
                }

                break;

            case PLAYFABREQUEST.GET_STATISTIC_VERSION:

                break;

            case PLAYFABREQUEST.UPDATE_STATISTIC:

                if (onPlayerStatisticUpdated != null)
                {
                    onPlayerStatisticUpdated(false);
                }

                break;

            case PLAYFABREQUEST.GET_PLAYER_STATISTIC_VALUE:

                break;

            //---------------USER MANAGEMENT-------------//

            case PLAYFABREQUEST.LINK_FACEBOOK:

                if (error.Error == PlayFabErrorCode.LinkedAccountAlreadyClaimed)
                {
                    // The lookup reply goes to OnGetPlayFabIdFromFacebook, which loads that
                    // account's public data into onPlayerDataReceived.
                    PlayFabManager.GetPlayFabIdFromFacebook(FacebookManager.Instance.GetFBId());

                    if (onFacebookAccountLinked != null)
                    {
                        onFacebookAccountLinked(false);
                    }

                }
                else if (error.Error == PlayFabErrorCode.AccountAlreadyLinked)
                {
                    if (onFacebookAccountLinked != null)
                    {
                        onFacebookAccountLinked(true);
                    }
                }

                break;

            case PLAYFABREQUEST.LOGIN_FACEBOOK:

                // A failed Facebook login always leaves the state LOGGED_OUT, whatever the error
                // code.
                current_state = PLAYFABSTATE.LOGGED_OUT;

                if (error.Error == PlayFabErrorCode.LinkedAccountAlreadyClaimed)
                {
                    PlayFabManager.GetPlayFabIdFromFacebook(FacebookManager.Instance.GetFBId());

                    if (onFacebookAccountLinked != null)
                    {
                        onFacebookAccountLinked(false);
                    }

                }
                else if (error.Error == PlayFabErrorCode.AccountAlreadyLinked)
                {
                    if (onFacebookAccountLinked != null)
                    {
                        onFacebookAccountLinked(true);
                    }
                }

                break;

            default:

                if (error.Error == PlayFabErrorCode.LinkedAccountAlreadyClaimed)
                {
                    PlayFabManager.GetPlayFabIdFromFacebook(FacebookManager.Instance.GetFBId());

                    if (onFacebookAccountLinked != null)
                    {
                        onFacebookAccountLinked(false);
                    }

                }
                else if (error.Error == PlayFabErrorCode.AccountAlreadyLinked)
                {
                    if (onFacebookAccountLinked != null)
                    {
                        onFacebookAccountLinked(true);
                    }
                }

                break;
        }

        CurrentRequest = PLAYFABREQUEST.NONE;
    }

    private void OnRegisterGame(ExecuteCloudScriptResult result)
    {
        _isBusy = false;

        JsonObject jsonResult;

        // Starts as "". If the script returns no error and no FunctionResult, listeners receive an
        // empty string rather than a lobby ID or "ERROR".
        object lobbyResult = "";

        if (result.Error == null)
        {
            if (result.FunctionResult != null)
            {
                // The lobby ID sits one level down: FunctionResult holds a "Message" object, and
                // that object holds "LobbyId".
                jsonResult = (JsonObject)result.FunctionResult;

                object messageValue;

                jsonResult.TryGetValue("Message", out messageValue);

                jsonResult = (JsonObject)messageValue;

                jsonResult.TryGetValue("LobbyId", out lobbyResult);
            }
        }
        else
        {
            lobbyResult = "ERROR";
            Debug.LogError(result.Error.Message);

            if (onPlayFabError != null)
            {
                onPlayFabError(PlayFabErrorCode.UnknownError);
            }
        }

        if (onRegisterGame != null)
        {
            onRegisterGame((string)lobbyResult);
        }

        CurrentRequest = PLAYFABREQUEST.NONE;
    }

    private void OnMatchmakeResult(MatchmakeResult result)
    {
        _isBusy = false;

        // A ticket means a match was found and is still to be validated by the cloud script. A
        // null ticket counts as failure and is reported as UnknownError.
        if (result.Ticket != null)
        {
            RedeemMatchmakerTicket(result.LobbyID, result.Ticket);
        }
        else
        {
            matchmaker.MatchmakeFailed();

            if (onPlayFabError != null)
            {
                onPlayFabError(PlayFabErrorCode.UnknownError);
            }
        }

        CurrentRequest = PLAYFABREQUEST.NONE;
    }

    private void OnTicketRedeemed(ExecuteCloudScriptResult result)
    {
        _isBusy = false;

        object validated;

        if (result.Error != null)
        {
            Debug.LogError(result.Error.Message);
            // A script error reports false. Otherwise the value is the "TicketIsValid" field, cast
            // to bool for onGameValidated.
            validated = false;
        }
        else
        {
            JsonObject functionResult = (JsonObject)result.FunctionResult;

            functionResult.TryGetValue("TicketIsValid", out validated);
        }

        if (onGameValidated != null)
        {
            onGameValidated((bool)validated);
        }

        CurrentRequest = PLAYFABREQUEST.NONE;
    }

    private void OnFriendsListReceived(GetFriendsListResult result)
    {
        _isBusy = false;

        List<PlayFabFacebookFriend> friendList = new List<PlayFabFacebookFriend>();

        if (result.Friends != null)
        {
            for (int i = 0; i < result.Friends.Count; i++)
            {
                bool friendState = false;

                // Only friends with a Facebook linked account are kept, with one entry per
                // Facebook link found. Each starts with state false and its last-login time.
                var len = result.Friends[i].Profile.LinkedAccounts.Count;

                for (int j = 0; j < len; j++)
                {
                    if (result.Friends[i].Profile.LinkedAccounts[j].Platform == LoginIdentityProvider.Facebook)
                    {
                        PlayFabFacebookFriend facebookFriend = new PlayFabFacebookFriend(result.Friends[i].FriendPlayFabId, result.Friends[i].Profile.LinkedAccounts[j].PlatformUserId, result.Friends[i].Profile.DisplayName);

                        facebookFriend.SetState(friendState);
                        facebookFriend.SetLogin(((DateTime)result.Friends[i].Profile.LastLogin));

                        friendList.Add(facebookFriend);
                    }
                }
            }
        }
        else
        {
            // A null Friends list raises UnknownError. The empty list is still stored in friends
            // and passed to onFriendsListReceived, which clears any earlier list.
            if (onPlayFabError != null)
            {
                onPlayFabError(PlayFabErrorCode.UnknownError);
            }
        }

        // Recreated when missing, so SetFriendList always has a target.
        if (friends == null)
        {
            friends = new PlayFabFriends();
        }

        friends.SetFriendList(friendList);

        if (onFriendsListReceived != null)
        {
            onFriendsListReceived(friendList);
        }

        CurrentRequest = PLAYFABREQUEST.NONE;
    }

    private void OnGetCurrentGames(CurrentGamesResult result)
    {
        _isBusy = false;

        // Sized to GameCount, but a game is added only if it is Open and has a RANK tag. Open
        // games without the tag are logged and skipped.
        List<RankedGameInfo> currentGames = new List<RankedGameInfo>(result.GameCount);

        for (int i = 0; i < result.GameCount; i++)
        {
            foreach (var pair in result.Games[i].Tags)
            {
                Debug.Log(pair.Key + "," + pair.Value);
            }

            if (result.Games[i].GameServerStateEnum == GameInstanceState.Open)
            {
                string expectedRank;

                if (result.Games[i].Tags.TryGetValue("RANK", out expectedRank))
                {
                    // The host is taken as the first player ID, or null when the game has no
                    // players yet.
                    currentGames.Add(new RankedGameInfo(result.Games[i].LobbyID, result.Games[i].PlayerUserIds.Count > 0 ? result.Games[i].PlayerUserIds[0] : null, expectedRank, result.Games[i].RunTime));
                }
                else
                {
                    Debug.Log("Rank couldn't be retrieved " + result.Games[i].LobbyID);
                }
            }

        }
        if (onGetCurrentGames != null)
        {
            onGetCurrentGames(currentGames);
        }

        CurrentRequest = PLAYFABREQUEST.NONE;
    }

    private void OnFacebookLogin(bool validLogin)
    {
        // _isBusy is cleared first. Each branch below, except the coroutine's later steps, then
        // sets it again at once by starting a new request.
        _isBusy = false;

        // Valid Facebook login: a logged-in player links Facebook to the current account, and
        // anyone else logs in with Facebook. Invalid login: a logged-in player relinks the device
        // and then unlinks Facebook, and anyone else falls back to device login. In both invalid
        // cases the friends are cleared.
        if (validLogin == true)
        {
            if (IsUserLogged())
            {
                Debug.Log("Linkin facebook");
                LinkFacebook(FacebookManager.Instance.GetCurrentAccessToken());
            }
            else
            {
                LoginWithFacebook(FacebookManager.Instance.GetCurrentAccessToken());
            }
        }
        else
        {
            if (IsUserLogged())
            {
                StartCoroutine(LinkDeviceUnlinkFacebookProcess());
            }
            else
            {
                PlayFabLogin(string.Empty);
            }

            if (friends != null)
            {
                Debug.Log("Clearing friends");
                friends.ClearFriends();
            }
        }
    }

    /// <summary>
    /// The device is linked before Facebook is unlinked. Each WaitUntil holds until something
    /// clears _isBusy, whether a response or HandlePlayFabError, so UnlinkFacebook is sent only
    /// after the link request has been answered.
    /// </summary>
    IEnumerator LinkDeviceUnlinkFacebookProcess()
    {
        Debug.Log("beginning unlinking process");

        LinkDevice();

        yield return new WaitUntil(() => !IsBusy());

        UnlinkFacebook();

        yield return new WaitUntil(() => !IsBusy());

        UnlinkProcessFinished();
    }

    void UnlinkProcessFinished()
    {
        Debug.Log("Account unlinked!");
    }

    private void OnFriendGamesReceived(CurrentGamesResult result)
    {
        _isBusy = false;

        List<FriendGameInfo> currentGames = new List<FriendGameInfo>(result.GameCount);

        for (int i = 0; i < result.GameCount; i++)
        {
            // Every game is listed, open or not, with an open flag. One entry is added per game,
            // so currentGames[i] is the entry for Games[i].
            currentGames.Add(new FriendGameInfo(result.Games[i].LobbyID, result.Games[i].PlayerUserIds.Count > 0 ? result.Games[i].PlayerUserIds[0] : null, result.Games[i].GameServerStateEnum == GameInstanceState.Open));

            if (result.Games[i].Tags.ContainsKey("ExpectedFriend"))
            {
                currentGames[i].SetExpectedUser(result.Games[i].Tags["ExpectedFriend"]);
            }

            if (result.Games[i].Tags.ContainsKey("Mode"))
            {
                // The Mode tag holds the online mode plus one, as written by
                // RegisterGameFromServer. int.Parse throws if the tag is not numeric.
                currentGames[i].SetMode(int.Parse(result.Games[i].Tags["Mode"]));
            }

        }

        if (onGetFriendGames != null)
        {
            onGetFriendGames(currentGames);
        }

        CurrentRequest = PLAYFABREQUEST.NONE;
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Outside Home, friend-game pooling is switched off. Entering Home lets the matchmaker
        // find its references again, resets the friend games and turns pooling back on.
        if (scene.name != "Home")
        {
            friends.SetPoolState(false);
        }
        else
        {
            if (matchmaker != null)
            {
                matchmaker.LookForReferences();
            }

            if (friends != null)
            {
                friends.ResetFriendGames();
                friends.SetPoolState(true);
            }
        }

        // Every scene load resets CurrentRequest, so a reply arriving after a load is handled as
        // if no request kind were set.
        CurrentRequest = PLAYFABREQUEST.NONE;
    }

    private void OnGetPlayerData(GetUserDataResult result)
    {
        _isBusy = false;

        if (result.Data != null)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();

            foreach (var entry in result.Data)
            {
                // Entries whose permission is not Public are dropped from the dictionary handed to
                // onPlayerDataReceived.
                if (entry.Value.Permission == UserDataPermission.Public)
                {
                    dict.Add(entry.Key, entry.Value.Value);
                }
            }

            if (onPlayerDataReceived != null)
            {
                onPlayerDataReceived(dict);
            }
        }
        else
        {
            // A null Data set is reported as UnknownError, and onPlayerDataReceived is not raised.
            Debug.LogError("No data requested was found");

            if (onPlayFabError != null)
            {
                onPlayFabError(PlayFabErrorCode.UnknownError);
            }
        }
        CurrentRequest = PLAYFABREQUEST.NONE;
    }

    private void OnGetPlayerElo(GetUserDataResult result)
    {
        _isBusy = false;

        if (result.Data != null)
        {
            string valueFound = string.Empty;

            foreach (var entry in result.Data)
            {
                if (entry.Key == "ELO")
                {
                    valueFound = entry.Value.Value;
                }
            }

            int elo;

            // For example, "1250" yields 1250, while a missing key (still "") or "abc" yields
            // 1000. A null Data set also reports 1000.
            if (!int.TryParse(valueFound, out elo))
            {
                Debug.Log("value couldn't be parsed");

                elo = 1000;
            }

            if (onPlayerEloReceived != null)
            {
                onPlayerEloReceived(elo);
            }
        }
        else
        {
            if (onPlayerEloReceived != null)
            {
                onPlayerEloReceived(1000);
            }
        }
        CurrentRequest = PLAYFABREQUEST.NONE;
    }

    private void OnHeartbeatRefresh(ExecuteCloudScriptResult result)
    {
        _isBusy = false;

        if (result.Error != null)
        {
            Debug.LogError(result.Error.Message);

            matchmaker.RefreshFail();
        }
        CurrentRequest = PLAYFABREQUEST.NONE;
    }

    private void OnGetPlayFabIdFromFacebook(GetPlayFabIDsFromFacebookIDsResult result)
    {
        _isBusy = false;

        if (result.Data != null)
        {
            // Only the first ID found is used. That account's four public keys are then fetched,
            // and the reply goes through OnGetPlayerData.
            var userId = result.Data[0].PlayFabId;

            PlayFabManager.GetPublicPlayerData(new List<string> { "Data", "Gear", "Levels", "Energy" }, userId);
        }

        CurrentRequest = PLAYFABREQUEST.NONE;
    }

    private void OnDeletedUser(ExecuteCloudScriptResult result)
    {
        _isBusy = false;
        // Shared completion for cloud script calls whose result is not needed.
        CurrentRequest = PLAYFABREQUEST.NONE;
    }

    private void OnResponseReceived()
    {
        _isBusy = false;
        CurrentRequest = PLAYFABREQUEST.NONE;
    }

    void Update()
    {
        // Runs every frame, so friends and matchmaker must exist from Awake onward. Whether
        // pooling or a heartbeat happens is decided by the helpers' own checks.
        if (friends.CanPoolFriendGames())
        {
            friends.PoolFriendGames();
        }

        if (matchmaker.MustRefreshHeartBeat())
        {
            matchmaker.RefreshHeartbeat();
        }
    }

    internal bool IsBusy()
    {
        return _isBusy;
    }
}
