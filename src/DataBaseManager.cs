/*
 * Acts as a single persistent gateway between the game and a set of server scripts, posting
 * WWWForm requests and routing each answer to whichever scene manager is loaded. Each request
 * method builds a form, records its kind in currentRequest and starts a coroutine, which restores
 * that kind once the response arrives and calls SendSuccessOperation or SendFailOperation to
 * switch on it. A transport error and a body of exactly "FAIL" both count as failure. Login runs
 * as a chain in which one answer starts the next request, passing ids along in temp_id. Scene
 * loads set _mpManager, _init and _mp, and _lastQueryTime with timeWindow throttles stats and coin
 * saves.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using System;
using System.Net;

public partial class DataBaseManager : MonoBehaviour
{
    /// <summary>
    /// Tags what a pending request was for, so the shared success and fail handlers know how to
    /// read its answer. UPDATE_PIC and UPDATE_FLAG have no case in either switch, so their answers
    /// and errors are dropped.
    /// </summary>
    enum TypeOfRequest { GET_GEOLOC, GET_LOGIN, SET_LOGIN, UPDATE_COIN, SET_USERDATA, UPDATE_USERDATA, GET_USERDATA, UPDATE_PIC, UPDATE_FLAG, UPDATE_NAME, NORMALIZE_LEVEL, GET_FBID, GET_FRIENDID, GET_LEVELGAMES, LINK_FBACCOUNT, CHECK_USERID }

    /// <summary>
    /// Every endpoint is built as server_url + folder + script name with no separator added, so any
    /// slashes must already be part of these strings.
    /// </summary>
    public string server_url = "";
    public string folder = "";
    //the database connection (host, user, password, name) stays with the PHP scripts on the server; requests carry only their own fields
    public float timeWindow = 1f; /*a stats or coins save sooner than this after the last query is skipped*/

    /// <summary>
    /// Script names are public fields, so each can be set per instance, and each is appended to
    /// server_url + folder.
    /// </summary>
    public string getUserPHP = "getUser.php";
    public string updateCoinPHP = "updateCoin.php";
    public string getUserDataPHP = "getUserData.php";
    public string insertUserDataPHP = "insertUserData.php";
    public string updateUserDataPHP = "updateUserData.php";
    public string updateProfilePicPHP = "updateProfilePic.php";
    public string updateFlagPHP = "updateFlag.php";
    public string updateNamePHP = "updateName.php";
    public string normalizeLevelPHP = "normalizeLevel.php";
    public string getFBUserPHP = "getFBUser.php";
    public string getLevelGamesPHP = "getLevelGames.php";
    public string insertFBUserPHP = "insertFBUser.php";
    public string checkUserPHP = "checkUser.php";
    public string insertUserPHP = "insertUser.php";

    /// <summary>
    /// Shared by every request. A request method sets it just before starting its coroutine, and
    /// StartCoroutine runs WaitForDBAnswer up to its first yield at once, so the kind is captured
    /// before any other request can overwrite it.
    /// </summary>
    TypeOfRequest currentRequest;
    /// <summary>
    /// Only UpdateCoins and UpdateUserData read this, and each skips its save when fewer than
    /// timeWindow seconds have passed. Example: timeWindow 1, last stamp 10.4, save at 11.2 gives
    /// 0.8 &lt; 1, so nothing is sent and no callback follows.
    /// </summary>
    float _lastQueryTime;
    /// <summary>
    /// Carries a user id between chained steps: written by GET_LOGIN (Facebook logged in),
    /// SET_LOGIN and GET_FBID answers, and read by the SET_USERDATA and CHECK_USERID handlers.
    /// </summary>
    string temp_id;
    /// <summary>
    /// Friend index that GET_LEVELGAMES answers and failures are reported against to
    /// FacebookManager.
    /// </summary>
    int friend_index;

    /// <summary>
    /// Each of these three is set only in its own scene and nulled otherwise, and the scene names
    /// differ, so at most one is non-null at a time.
    /// </summary>
    MultiplayerManager _mpManager;
    GameInitializer _init;
    MultiplayerManagerV2 _mp;

    //creates a new user id for the device id; answers the id or EXIST
    void InsertUser(string device_id)
    {
        // The answer is handled as SET_LOGIN: either the new id or "EXIST".
        WWWForm form = new WWWForm();
        form.AddField("device_id", device_id);

        WWW www = new WWW(server_url + folder + insertUserPHP, form);
        currentRequest = TypeOfRequest.SET_LOGIN;
        StartCoroutine(WaitForDBAnswer(www));
    }

    /// <summary>
    /// Backing field for the singleton; Awake fills it with the first instance.
    /// </summary>
    static DataBaseManager instance = null;
    public static DataBaseManager Instance { get { return instance; } }

    void Awake()
    {
        // The first instance survives scene loads and every later copy destroys itself, so exactly
        // one object receives answers and scene callbacks.
        if (Instance == null)
        {
            DontDestroyOnLoad(this.gameObject);
            instance = this;

            // Starts the throttle clock, so a stats or coin save within timeWindow of startup is
            // skipped.
            _lastQueryTime = Time.time;
        }
        else if (Instance != this)
        {
            Destroy(this.gameObject);            
        }
    }

   

    public void GetCountryCode()
    {
        // WebClient.DownloadString is synchronous and blocks the frame until the IP text arrives.
        // A network failure here throws from this method rather than reaching SendFailOperation.
        // Trim drops the trailing newline before the IP is placed in the next URL.
        var ip = new WebClient().DownloadString(StandIn.Settings.Redirect("http://icanhazip.com")).Trim();
        // The JSON answer is parsed by CountryCodeManager in the GET_GEOLOC success case.
        WWW www = new WWW("http://freegeoip.net/json/" + ip);
        currentRequest = TypeOfRequest.GET_GEOLOC;
        StartCoroutine(WaitForDBAnswer(www));
    }

    void OnDisable()
    {
        // Pairs with the subscription in OnEnable, so a disabled or destroyed instance stops
        // reacting to scene loads.
        SceneManager.sceneLoaded -= LevelWasLoaded;
    }

    void OnEnable()
    {
        SceneManager.sceneLoaded += LevelWasLoaded;
    }

    //chooses the current game manager based on the active scene
    void LevelWasLoaded(Scene scene, LoadSceneMode mode)
    {
        // Scene names are matched exactly; any other scene leaves all three managers null, so most
        // handlers then do nothing visible.
        if (scene.name == "MainMenu")
        {
            _mpManager = GameObject.Find("MultiplayerPanel").GetComponent<MultiplayerManager>();
        }
        else
        {
            _mpManager = null;
        }

        //if the current scene is the init scene, assign to _init the current GameInitializer
        if (scene.name == "InitScene")
        {
            _init = GameObject.FindGameObjectWithTag("gameinit").GetComponent<GameInitializer>();
        }
        else
        {
            _init = null;
        }

        if (scene.name == "Home")
        {
            _mp = FindObjectOfType<MultiplayerManagerV2>();
        }
        else
        {
            _mp = null;
        }
    }

    public void GetUserID(string device_id)
    {
        WWWForm form = new WWWForm();
        form.AddField("device_id", device_id);

        // Stamping here makes a stats or coin save right after a login lookup wait out timeWindow.
        _lastQueryTime = Time.time;

        WWW www = new WWW(server_url + folder + getUserPHP, form);
        currentRequest = TypeOfRequest.GET_LOGIN;
        StartCoroutine(WaitForDBAnswer(www));
    }

    internal void UpdateCoins(UserData userData)
    {
        // A null argument falls back to the current user held by MultiplayerParams.
        if (userData == null)
        {
            MultiplayerParams.Instance.GetUser(out userData);
        }

        // When throttled, the call is silently dropped: no request, no handler, no retry.
        if (Time.time - _lastQueryTime >= timeWindow)
        {
            WWWForm form = new WWWForm();

            form.AddField("id", userData.GetDBIndex().ToString());

            // The negative value is clamped on the object itself, so the local copy matches what
            // is sent.
            if(userData.coin<0)
            {
                userData.coin = 0;
            }
            form.AddField("coin", userData.GetCoin().ToString());

            _lastQueryTime = Time.time;

            WWW www = new WWW(server_url + folder + updateCoinPHP, form);
            currentRequest = TypeOfRequest.UPDATE_COIN;
            StartCoroutine(WaitForDBAnswer(www));
        }
    }

    /// <summary>
    /// Bypasses currentRequest and the shared switches: the raw WWW, whether it holds an error or
    /// "FAIL", is given to FacebookManager.FriendDataAnswer.
    /// </summary>
    internal void GetFriendFullData(int index)
    {
        WWWForm form = new WWWForm();
        form.AddField("id", index.ToString());

        WWW www = new WWW(server_url + folder + getUserDataPHP, form);
        StartCoroutine(FriendDataResponse(www));
    }

    IEnumerator FriendDataResponse(WWW request)
    {
        yield return request;

        FacebookManager.Instance.FriendDataAnswer(request);
    }

    public void CreateUserData(UserData userData)
    {
        WWWForm form = new WWWForm();
        form.AddField("id", userData.GetDBIndex().ToString());
        form.AddField("name", userData.GetName());
        form.AddField("level", userData.GetLevel());
        form.AddField("currentexp", userData.GetCurrentExp());
        form.AddField("coin", userData.GetCoin().ToString());
        // A new record always starts its win, game, goal and streak counts at zero, whatever
        // userData holds.
        form.AddField("wongames", "0");
        form.AddField("totalgames", "0");
        form.AddField("goals", "0");
        form.AddField("winstreak", "0");
        form.AddField("flag", userData.GetFlag().ToString());

        WWW www = new WWW(server_url + folder + insertUserDataPHP, form);
        currentRequest = TypeOfRequest.SET_USERDATA;
        _lastQueryTime = Time.time;
        StartCoroutine(WaitForDBAnswer(www));
    }

    //used to update user wins, coins, exp, etc after a game
    public void UpdateUserData(UserData userData)
    {
        // The throttle is checked before the null fallback, so a throttled call never touches
        // MultiplayerParams.
        if (Time.time - _lastQueryTime >= timeWindow)
        {
            if (userData == null)
            {
                MultiplayerParams.Instance.GetUser(out userData);
            }

            // Every counter sent below is clamped to zero first, and the clamped values stay in
            // userData.
            if(userData.coin<0)
            {
                userData.coin = 0;
            }
            if(userData.level<0)
            {
                userData.level = 0;
            }
            if(userData.currentexp<0)
            {
                userData.currentexp = 0;
            }
            if(userData.goals<0)
            {
                userData.goals = 0;
            }
            if(userData.wongames<0)
            {
                userData.wongames = 0;
            }
            if(userData.winstreak<0)
            {
                userData.winstreak = 0;
            }
            if(userData.totalgames<0)
            {
                userData.totalgames = 0;
            }
            

            WWWForm form = new WWWForm();

            // Some values come through getters and others straight from fields; all are sent as
            // decimal strings.
            form.AddField("id", userData.GetDBIndex().ToString());
            form.AddField("level", userData.GetLevel().ToString());
            form.AddField("currentexp", userData.GetCurrentExp().ToString());
            form.AddField("coin", userData.GetCoin().ToString());
            form.AddField("wongames", userData.GetWonGames().ToString());
            form.AddField("totalgames", userData.GetTotalGames().ToString());
            form.AddField("goals", userData.goals.ToString());
            form.AddField("winstreak", userData.winstreak.ToString());
            form.AddField("losegames", userData.losegames.ToString());
            form.AddField("totalshots", userData.totalshots.ToString());
            form.AddField("sidegoals", userData.sidegoals.ToString());
            form.AddField("cornergoals", userData.cornergoals.ToString());
            form.AddField("goalstreak", userData.goalstreak.ToString());
            form.AddField("cup0", userData.cup0.ToString());
            form.AddField("cup1", userData.cup1.ToString());
            form.AddField("cup2", userData.cup2.ToString());

            WWW www = new WWW(server_url + folder + updateUserDataPHP, form);
            currentRequest = TypeOfRequest.UPDATE_USERDATA;
            _lastQueryTime = Time.time;
            StartCoroutine(WaitForDBAnswer(www));
        }
    }

    //called normally at login to get user data, or after opponent data is requested from an invitation (both users get random ID)
    public void GetUserData(string index)
    {
        // The id is posted as given. The answer goes to GET_USERDATA, whose handler decides, by
        // the loaded manager, whether it is the local user or an opponent.
        WWWForm form = new WWWForm();
        form.AddField("id", index);

        WWW www = new WWW(server_url + folder + getUserDataPHP, form);
        currentRequest = TypeOfRequest.GET_USERDATA;
        _lastQueryTime = Time.time;
        StartCoroutine(WaitForDBAnswer(www));
    }

    //used to update only the user profile pic
    public void UpdateProfilePic(int index, int pic)
    {
        // Sent as UPDATE_PIC, which neither handler switch covers, so success and failure are both
        // ignored.
        WWWForm form = new WWWForm();

        form.AddField("id", index.ToString());
        form.AddField("profilepic", pic.ToString());

        WWW www = new WWW(server_url + folder + updateProfilePicPHP, form);
        currentRequest = TypeOfRequest.UPDATE_PIC;
        StartCoroutine(WaitForDBAnswer(www));
    }

    //used to update only the user flag
    public void UpdateFlag(int index, int flag)
    {
        // Sent as UPDATE_FLAG, which neither handler switch covers, so the result is not reported.
        WWWForm form = new WWWForm();

        form.AddField("id", index.ToString());
        form.AddField("flag", flag.ToString());

        WWW www = new WWW(server_url + folder + updateFlagPHP, form);
        currentRequest = TypeOfRequest.UPDATE_FLAG;
        StartCoroutine(WaitForDBAnswer(www));
    }

    public void UpdateName(int index, string newName)
    {
        WWWForm form = new WWWForm();

        form.AddField("id", index.ToString());
        form.AddField("name", newName);

        // UPDATE_NAME has an empty success case and no fail case, so the result is not reported.
        WWW www = new WWW(server_url + folder + updateNamePHP, form);
        currentRequest = TypeOfRequest.UPDATE_NAME;
        StartCoroutine(WaitForDBAnswer(www));
    }

    //updates user level stats
    public void UpdateNormalizeLevel(int index, int level, int exp, int flag)
    {
        WWWForm form = new WWWForm();

        form.AddField("id", index.ToString());
        form.AddField("level", level.ToString());
        form.AddField("currentexp", exp.ToString());
        form.AddField("flag", flag.ToString());

        // On success the handler goes on to fetch the country code, chaining level normalization
        // into a flag refresh.
        WWW www = new WWW(server_url + folder + normalizeLevelPHP, form);
        currentRequest = TypeOfRequest.NORMALIZE_LEVEL;
        StartCoroutine(WaitForDBAnswer(www));
    }

    //asks for the user id associated to the logged facebook id
    internal void GetFacebookUserID(string fb_id)
    {
        // The posted value is the id FacebookManager currently reports. A linked id leads to
        // GET_FBID success and data loading; "FAIL" leads to FBIdFound(false).
        currentRequest = TypeOfRequest.GET_FBID;
        WWWForm form = new WWWForm();
        form.AddField("fb_id", FacebookManager.Instance.GetFBId());

        _lastQueryTime = Time.time;

        WWW www = new WWW(server_url + folder + getFBUserPHP, form);
        StartCoroutine(WaitForDBAnswer(www));
    }

    /// <summary>
    /// Returns an enumerator, so the caller must run it with StartCoroutine. It waits inline
    /// instead of going through WaitForDBAnswer, then feeds the shared handlers.
    /// </summary>
    internal IEnumerator GetFacebookFriendID(string fb_id, int index = -1)
    {
        WWWForm form = new WWWForm();
        form.AddField("fb_id", fb_id);

        _lastQueryTime = Time.time;

        WWW www = new WWW(server_url + folder + getFBUserPHP, form);

        yield return www;

        // Set only after the wait, because other requests may have changed currentRequest
        // meanwhile. The handlers run synchronously right after, so nothing can change it in
        // between.
        currentRequest = TypeOfRequest.GET_FRIENDID;
        // With the default -1, friend_index keeps whatever an earlier call stored.
        if(index!=-1)
        {
            //we want to know which friend index was asked to know wether it is a user we already have in the RemoteFriendsList
            friend_index = index;
        }

        // Same three-way split as WaitForDBAnswer: a transport error, a literal "FAIL", or success
        // with the body.
        if (www.error == null)
        {
            if (www.text == "FAIL")
            {
                SendFailOperation(www.text);
            }
            else
            {
                SendSuccessOperation(www.text);
            }
        }
        else
        {
            SendFailOperation(www.error);
        }
    }

    /// <summary>
    /// Also a coroutine for the caller to start. It reports against friendIndex, which is stored
    /// after the wait together with the request kind.
    /// </summary>
    internal IEnumerator GetFriendBasicData(string id, int friendIndex)
    {
        WWWForm form = new WWWForm();
        form.AddField("id", id);

        _lastQueryTime = Time.time;

        WWW www = new WWW(server_url + folder + getLevelGamesPHP, form);

        yield return www;

        //set once the answer is here, as other requests sent meanwhile set them too
        currentRequest = TypeOfRequest.GET_LEVELGAMES;
        friend_index = friendIndex;

        if (www.error == null)
        {
            if (www.text == "FAIL")
            {
                SendFailOperation(www.text);
            }
            else
            {
                SendSuccessOperation(www.text);
            }
        }
        else
        {
            SendFailOperation(www.error);
        }
    }

    //links facebook id to local user id
    internal void InsertFacebookUser(string id, string fb_id)
    {
        // Set before StartCoroutine so WaitForDBAnswer captures LINK_FBACCOUNT. A failure is
        // ignored, and success either unlocks the connection or calls FacebookLogin(1).
        currentRequest = TypeOfRequest.LINK_FBACCOUNT;

        WWWForm form = new WWWForm();
        form.AddField("id", id);
        form.AddField("fb_id", fb_id);

        _lastQueryTime = Time.time;

        WWW www = new WWW(server_url + folder + insertFBUserPHP, form);
        StartCoroutine(WaitForDBAnswer(www));
    }

    //used to check if user id found with facebook id is in use by an other facebook account
    internal void CheckLinkedUser(string id)
    {
        // Success loads the data for temp_id. Failure only shows a message, except in the init
        // scene, where it reports a read error.
        currentRequest = TypeOfRequest.CHECK_USERID;

        WWWForm form = new WWWForm();
        form.AddField("id", id);

        _lastQueryTime = Time.time;

        WWW www = new WWW(server_url + folder + checkUserPHP, form);
        StartCoroutine(WaitForDBAnswer(www));
    }

    //gets some basic info of the user with the given id
    internal void GetUserLevelGames(string id)
    {
        Debug.Log("Trying to get user info by id: " + id);
        // Reuses the GET_LEVELGAMES handler, which reports against the current friend_index from
        // an earlier friend request, not against this id.
        currentRequest = TypeOfRequest.GET_LEVELGAMES;

        WWWForm form = new WWWForm();
        form.AddField("id", id);

        _lastQueryTime = Time.time;

        WWW www = new WWW(server_url + folder + getLevelGamesPHP, form);
        StartCoroutine(WaitForDBAnswer(www));
    }

    //generic handler for responses from the DB (main connector for other classes)
    IEnumerator WaitForDBAnswer(WWW request)
    {
        //the answer is handled as the request it answers, whatever was sent meanwhile
        TypeOfRequest type = currentRequest;
        // While waiting, other request methods may reassign currentRequest, which the handlers
        // read instead of a parameter.
        yield return request;
        currentRequest = type;

        // A transport error passes the error text on as failure, a body of exactly "FAIL" passes
        // "FAIL" on as failure, and any other body counts as success. This lets SendFailOperation
        // tell the two apart.
        if (request.error == null)
        {
            if (request.text == "FAIL")
            {
                SendFailOperation(request.text);
            }
            else
            {
                SendSuccessOperation(request.text);
            }
        }
        else
        {
            SendFailOperation(request.error);
        }
    }

    //when the operation succeds and the DB returns an answer
    void SendSuccessOperation(string text)
    {
        // Most branches test _mpManager, then _init, then _mp with else-if, so only the manager of
        // the current scene is updated.
        switch (currentRequest)
        {
            //first check at login with device id
            case TypeOfRequest.GET_LOGIN:
                if (_mpManager)
                {
                    _mpManager.UpdateLogingMessage("Retrieving user data...");
                }
                else if (_mp)
                {
                    _mp.UpdateLogingMessage("Retrieving user data...");
                }
                // With Facebook logged in, the found id is kept and checked for an existing link
                // first. The CHECK_USERID handler then loads temp_id either way on success.
                if (FacebookManager.Instance.IsUserLogged())
                {
                    temp_id = text;
                    CheckLinkedUser(text);
                }
                else
                {
                    GetUserData(text);
                }
                break;

            //new user created on DB
            case TypeOfRequest.SET_LOGIN:
                // text is the new id or "EXIST". Only the init-scene branch checks for "EXIST";
                // the others pass the text on as an id.
                if (_mpManager)
                {
                    _mpManager.UpdateLogingMessage("Welcome! We're creating a new profile just for you...");
                    _mpManager.CreateUserID(text);
                }
                else if (_init)
                {
                    _init.UpdateLogging("Welcome! We're creating a new profile just for you...");
                    // "EXIST" means the device already has a row, so the lookup is repeated, and
                    // it now ends in GET_LOGIN success.
                    if (text != "EXIST")
                    {
                        _init.CreateUserData(text);
                    }
                    else
                    {
                        //if the creation on DB fails with id already in use, ask again for the device's id
                        GetUserID(SystemInfo.deviceUniqueIdentifier);
                    }
                }
                else if (_mp)
                {
                    _mp.UpdateLogingMessage("Creating new Facebook account...");
                    _mp.CreateUserID(text);
                }
                // Kept for the SET_USERDATA step, which links or loads this id.
                temp_id = text;
                break;

            //user data created on DB
            case TypeOfRequest.SET_USERDATA:
                // After the data row exists, a Facebook session links the id in the menu scenes.
                // The init scene loads the data instead, and a guest in MainMenu is allowed to
                // connect.
                if (FacebookManager.Instance.IsUserLogged())
                {
                    if(_mpManager)
                    {
                        InsertFacebookUser(temp_id, FacebookManager.Instance.GetFBId());
                        _mpManager.UpdateLogingMessage("Linking account to Facebook...");
                    }
                    else if(_mp)
                    {
                        InsertFacebookUser(temp_id, FacebookManager.Instance.GetFBId());
                        _mp.UpdateLogingMessage("Linking account to Facebook...");
                    }
                    else if(_init)
                    {
                        GetUserData(temp_id);
                    }
                }
                else
                {
                    if (_mpManager)
                    {
                        _mpManager.AllowPhotonConnection();
                    }
                    else if(_init)
                    {
                        GetUserData(temp_id);
                    }
                }
                break;

            //user data loaded
            case TypeOfRequest.GET_USERDATA:
                //errors from DB are contained in html response
                if (text.Contains("html"))
                {
                    // An HTML body is treated as a server error even though the transport
                    // succeeded; the init scene gets no notice in this branch.
                    if (_mpManager)
                    {
                        _mpManager.ErrorReadingDB("Couldn't retrieve user progress.");
                    }
                    else if(_mp)
                    {
                        _mp.ErrorObtainingUserData();
                    }
                }
                else
                {
                    if (_mpManager)
                    {
                        _mpManager.UpdateLogingMessage("Data successfully loaded, connecting to game servers...");
                        _mpManager.SetUserData(text);
                    }
                    else if (_init)
                    {
                        _init.UpdateLogging("Data loaded, connecting to game servers...");
                        _init.SetLocalUser(text);
                    }
                    else if(_mp)
                    {
                        // In Home, loaded data belongs to the local user only during a Facebook
                        // login; otherwise it is taken as the opponent's, as in an invitation.
                        if(_mp.IsUserLoggingWithFacebook())
                        {
                            _mp.SetUserData(text);
                        }
                        else
                        {
                            _mp.SetOpponentData(text);
                        }
                    }
                }
                break;

            //user data updated
            case TypeOfRequest.UPDATE_USERDATA:
                if(_init)
                {
                    _init.UserUpdated();
                }
                break;

            //saved user coins
            case TypeOfRequest.UPDATE_COIN:
                if(_mp)
                {
                    _mp.UserUpdated();
                }
                break;

            case TypeOfRequest.UPDATE_NAME:

                break;

            //location data recovered
            case TypeOfRequest.GET_GEOLOC:
                {
                    // The flag is stored in MultiplayerParams in every scene, and only then is the
                    // loaded manager told.
                    CountryCodeManager code = new CountryCodeManager(text);
                    MultiplayerParams.Instance.SetFlag(code.GetFlag());
                    if (_mpManager)
                    {
                        _mpManager.UserNormalizedInDB();
                    }
                    else if (_init)
                    {
                        _init.NewUserFlag(code.GetFlag());
                    }
                    code = null;
                }
                break;

            //level of the user normalized and user updated in DB
            case TypeOfRequest.NORMALIZE_LEVEL:
                {
                    //make sure the country flag is retrieved (either on update or if not on this moment)
                    currentRequest = TypeOfRequest.GET_GEOLOC;
                    // GetCountryCode sets currentRequest to GET_GEOLOC itself and blocks on its IP
                    // download before the message below is shown.
                    GetCountryCode();

                    if(_mpManager)
                    {
                        _mpManager.UpdateLogingMessage("Checking connection country and updating flag");
                    }
                }
                break;

            //facebook linked account found
            case TypeOfRequest.GET_FBID:
                if (_mpManager)
                {
                    _mpManager.UpdateLogingMessage("Retrieving facebook linked account...");
                    _mpManager.FBIdFound(true);
                }
                else if(_mp)
                {
                    _mp.UpdateLogingMessage("Facebook account found, loading data...");
                    _mp.FBIdFound(true);
                }

                // text is the user id linked to the Facebook id. It is loaded now and kept in
                // temp_id for later steps.
                GetUserData(text);

                temp_id = text;

                break;

            //linked user id with facebook id procedure done
            case TypeOfRequest.LINK_FBACCOUNT:
                if (_mpManager)
                {
                    _mpManager.UserLinkedToFB();
                    _mpManager.AllowPhotonConnection();
                }
                else if(_mp)
                {
                    // In Home the link result is passed back through FacebookLogin with the
                    // argument 1.
                    _mp.FacebookLogin(1);
                }
                break;

            //returns the user id found with a given facebook id
            case TypeOfRequest.CHECK_USERID:
                if (_mpManager)
                {
                    _mpManager.UserLinkedToFB();
                }

                // Loads the id saved at GET_LOGIN, not the text of this answer.
                GetUserData(temp_id);

                break;

            //returns some basic info of the request facebook linked user (final operation of linking account)
            case TypeOfRequest.GET_LEVELGAMES:
                // The basic data is filed under friend_index, set by GetFriendBasicData or left
                // from an earlier call.
                FacebookManager.Instance.SetFriendBasicData(friend_index, text);
                break;

            //returns the user id linked to the given facebook id
            case TypeOfRequest.GET_FRIENDID:
                FacebookManager.Instance.SetFriendID(text);
                break;


            
        }
    }

    void SendFailOperation(string error)
    {
        switch (currentRequest)
        {
            //new user
            case TypeOfRequest.GET_LOGIN:
                //some actual error
                if (error != "FAIL")
                {
                    // Here both managers are checked separately, not with else-if; both are
                    // notified if both exist.
                    if (_mpManager)
                    {
                        _mpManager.ErrorReadingDB("Couldn't reach servers.\nCheck Internet connection.");
                    }
                    if (_init)
                    {
                        _init.ErrorReadingDB();
                    }
                }
                //error produced when device id is NOT FOUND in DB
                else
                {
                    // "FAIL" means the device id is unknown. A new user is inserted only from
                    // MainMenu or InitScene; Home just shows a message.
                    if (_mpManager)
                    {
                        _mpManager.UpdateLogingMessage("Welcome new user! We're creating your profile, just wait a moment...");                        
                        InsertUser(SystemInfo.deviceUniqueIdentifier);
                    }
                    else if(_init)
                    {
                        _init.UpdateLogging("New user detected. Creating new user profile...");
                        InsertUser(SystemInfo.deviceUniqueIdentifier);
                    }
                    else if(_mp)
                    {
                        _mp.UpdateLogingMessage("New user detected! Creating new user profile from local data...");
                    }

                    // The IsUserLogged preference is reset to 0 whichever scene is loaded.
                    PlayerPrefs.SetInt("IsUserLogged", 0);
                    Debug.Log("New user!");
                }
                break;

            //failed to read user data
            case TypeOfRequest.GET_USERDATA:
                // The Home manager is not told about this failure.
                if (_mpManager)
                {
                    _mpManager.GetUserDataFailed();
                }
                if(_init)
                {
                    _init.ErrorReadingDB();
                }
                break;

            //user id creation failed
            case TypeOfRequest.SET_LOGIN:
                if (_mpManager)
                {
                    _mpManager.ErrorReadingDB(error);
                }
                if(_init)
                {
                    _init.ErrorReadingDB();
                }
                break;

            //user data creation failed
            case TypeOfRequest.SET_USERDATA:
                if (_mpManager)
                {
                    _mpManager.ErrorReadingDB(error);
                }
                if(_init)
                {
                    _init.ErrorReadingDB();
                }
                break;

            //failed to save user data on DB
            case TypeOfRequest.UPDATE_USERDATA:
                {
                    // The message is logged in every scene; only MainMenu and the init scene get a
                    // UI error.
                    Debug.Log("There was an error saving user data");
                    if (_mpManager)
                    {
                        _mpManager.ErrorReadingDB(error);
                    }
                    if(_init)
                    {
                        _init.ErrorReadingDB();
                    }
                }
                break;

            //failed to save user coins on DB
            case TypeOfRequest.UPDATE_COIN:
                {
                    // A failed coin save is only logged, so the local coin value and the server
                    // can differ until the next save.
                    Debug.Log("There was an error removing entry fee coins from DB");
                }
                break;
            //failed to normalize user level
            case TypeOfRequest.NORMALIZE_LEVEL:
                {
                    if (_mpManager)
                    {
                        _mpManager.ErrorReadingDB(error);
                    }
                }
                break;
            //facebook linked user not found
            case TypeOfRequest.GET_FBID:
                {
                    // Not finding a link is an expected path in the menus, where the guest account
                    // goes on to be linked. Only the init scene treats it as an error.
                    if (_mpManager)
                    {
                        _mpManager.UpdateLogingMessage("Linking guest account to Facebook...");
                        _mpManager.FBIdFound(false);
                    }
                    else if(_mp)
                    {
                        _mp.UpdateLogingMessage("Linking guest account to Facebook...");
                        _mp.FBIdFound(false);
                    }
                    else if(_init)
                    {
                        _init.ErrorReadingDB();
                    }
                }
                break;

            case TypeOfRequest.GET_GEOLOC:
                // Only the init scene falls back to the default flag from the parameterless
                // CountryCodeManager; elsewhere the flag is left as it was.
                if(_init)
                {
                    //use default flag
                    CountryCodeManager code = new CountryCodeManager();                    
                    _init.NewUserFlag(code.GetFlag());
                }
                break;

            // A failed link is ignored, so no manager is told and the login flow does not continue
            // from here.
            case TypeOfRequest.LINK_FBACCOUNT:

                break;

            case TypeOfRequest.CHECK_USERID:
                {
                    // Failing this check means the id is already tied to another Facebook account,
                    // and the menus only show that a new one is being created.
                    if (_mpManager)
                    {
                        _mpManager.UpdateLogingMessage("Found FB account linked to this device, creating new one...");
                    }
                    else if(_mp)
                    {
                        _mp.UpdateLogingMessage("Found FB account linked to this device, creating new one...");
                    }
                    else if(_init)
                    {
                        _init.ErrorReadingDB();
                    }
                }
                break;
            //requested friend id not found in DB
            case TypeOfRequest.GET_FRIENDID:
                // "-1" tells FacebookManager the friend has no linked user id.
                FacebookManager.Instance.SetFriendID("-1");
                break;

            //requested friend local id not found in DB
            case TypeOfRequest.GET_LEVELGAMES:
                {
                    // Reports the missing friend under the index stored with the request.
                    FacebookManager.Instance.FriendDataNotFound(friend_index);
                    break;
                }
        }
    }
}
