/*
 * Keeps one persistent Facebook SDK session object for the game: it logs in and out, fetches the
 * player's first name and profile picture, and holds the friend list. Awake keeps a single
 * instance and starts SDK init. FacebookLogin asks for read permissions, and a successful
 * OnFBLogin runs LoginAction, whose two Graph requests fill the name and picture through callbacks
 * that notify whichever scene UI is present. OnLoadedScene refreshes those UI references as scenes
 * load. Login state is saved through DataSaveManager.LoggedType, with 2 for logged in and 1 for
 * not, and broadcast by onFacebookLogin.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;

public partial class FacebookManager : MonoBehaviour
{
  /// <summary>
  /// Raised with true after a successful login, and with false after a login error or a logout; a
  /// cancelled login does not raise it.
  /// </summary>
  public static event Action<bool> onFacebookLogin;

  private static FacebookManager instance;

  private FriendsManager friends;
  /// <summary>
  /// Friend IDs waiting for a picture; the head is the request in flight, and only
  /// FriendPictureReceived removes it.
  /// </summary>
  private Queue<string> photoIDqueue;
  private Texture2D profilePic;
  private string localPictureURL, facebookName, friendPictureURL;
  /// <summary>
  /// _hasUserLogged is set only by this class's login flow, so IsUserLogged also needs the SDK to
  /// report a login; _lastOpSucceeded records the latest friend lookup step.
  /// </summary>
  private bool _hasUserLogged, _dataLoaded, _friendListUpdated, _lastOpSucceeded;

  private MultiplayerManager _mpManager;
  private MultiplayerManagerV2 _mp;
  private GameInitializer _init;
  private FriendUI frUI;

  public static global::FacebookManager Instance { get { return instance; } }

	private void Awake()
	{
    // The first instance survives scene loads and owns SDK init; any later copy, such as one in a
    // reloaded scene, destroys itself.
    if (instance == null)
    {
      instance = this;
      DontDestroyOnLoad(gameObject);
      friends = new FriendsManager();

      FB.Init(OnInitComplete, OnHideUnity, null);
      // Only the kept instance subscribes, so the scene hook runs once per load.
      SceneManager.sceneLoaded += OnLoadedScene;

      _hasUserLogged = false;
      _dataLoaded = false;
      _friendListUpdated = false;
    }
    else if (instance != this)
    {
      Destroy(gameObject);
      return;
    }
	}



  internal bool IsProfilePicReady()
  {
    return (profilePic != null);//checks if Profile Picture is ready
  }

  internal bool HasAnyFriend()
  {
    return friends.HasFriends();
  }

  internal bool HasMoreFriends()
  {
    return friends.HasMoreFriends();
  }

  /// <summary>
  /// A Graph request is sent only when the queue was empty; with two IDs queued, the second waits
  /// until FriendPictureReceived dequeues the head and requests it.
  /// </summary>
  internal void GetFriendPicture(string id)
  {
    if(photoIDqueue == null) photoIDqueue = new Queue<string>();

    photoIDqueue.Enqueue(id);

    if (photoIDqueue.Count == 1)
      FB.API("/" + id + "/picture?type=large&redirect=false", HttpMethod.GET, FriendPictureCallback);
  }

  /// <summary>
  /// Each branch replaces only the references its scene provides, so references from other scenes
  /// keep pointing at destroyed objects, which Unity's bool test on components treats as false.
  /// </summary>
  private void OnLoadedScene(Scene scene, LoadSceneMode mode)
  {
    if (scene.name == "MainMenu")
    {
      _mpManager = GameObject.Find("MultiplayerPanel").GetComponent<MultiplayerManager>();
      frUI = GameObject.Find("UIScripts").GetComponent<FriendUI>();
    }
    else if (scene.name == "InitScene")
    {
      _init = GameObject.FindGameObjectWithTag("gameinit").GetComponent<GameInitializer>();
    }
    else if (scene.name == "Home")
    {
      _mp = GameObject.Find("Canvas").GetComponent<MultiplayerManagerV2>();
      frUI = GameObject.Find("UIScripts").GetComponent<FriendUI>();
    }
  }

  /// <summary>
  /// The init callback from Awake only activates the app; it does not log in.
  /// </summary>
  private void OnInitComplete()
  {
    Debug.Log("Facebook Init complete");
    _dataLoaded = false;
    FB.ActivateApp();
  }

  /// <summary>
  /// Used when FacebookLogin finds the SDK uninitialized, so the login continues once init
  /// completes.
  /// </summary>
  private void OnFBInit()
  {
    _dataLoaded = false;
    FB.ActivateApp();
    FacebookLogin();
  }

  internal void SetFriendsFromPlayFab(PlayFabFriends playFabFriends)
  {
    friends.SetFriendsFromPlayFab(playFabFriends);
  }

  private void OnHideUnity(bool focused)
  {
    if (focused)
    {
      Debug.Log("Unity regained focus");
    }
    else
    {
      Debug.Log("Facebook prompting HTML content");
    }
  }

  /// <summary>
  /// If a session already exists, it is logged out first, so a new login request runs in either
  /// case; the ads manager flag is set before each SDK dialog in this class.
  /// </summary>
  public void FacebookLogin()
  {
    List<string> permissions = new List<string>();
    permissions.Add("public_profile");
    permissions.Add("user_friends");

    if (FB.IsInitialized)
    {
      if (!FB.IsLoggedIn)
      {
        global::MacroAdsManager.Instance.noAdAfterOnPause = true;
        FB.LogInWithReadPermissions(permissions, OnFBLogin);
      }
      else
      {
        FB.LogOut();
        global::MacroAdsManager.Instance.noAdAfterOnPause = true;
        FB.LogInWithReadPermissions(permissions, OnFBLogin);
      }
    }
    else
    {
      // Uninitialized: init again with OnFBInit, which calls back into this method.
      FB.Init(OnFBInit, OnHideUnity, null);
    }
  }


  /// <summary>
  /// An error notifies every present UI, stores LoggedType 1 and raises onFacebookLogin(false); a
  /// cancel only notifies the Home or init scene and leaves saved state alone.
  /// </summary>
  private void OnFBLogin(ILoginResult result)
  {
    if (!result.Cancelled)
    {
      if (string.IsNullOrEmpty(result.Error))
      {
        LoginAction();
      }
      else
      {
        if (_mpManager)
        {
          _mpManager.CancelButton();
          _mpManager.PromptError("Facebook login error: " + result.Error);
        }

        if (_init)
        {
          _init.FacebookLoginError();
        }

        if (_mp)
        {
          _mp.FacebookLoginCancelled();
        }
        DataSaveManager.LoggedType = 1;
        DataSaveManager.SaveData();
        _hasUserLogged = false;
        if (onFacebookLogin != null)
          onFacebookLogin(false);
      }
    }
    else
    {
      if (_mp)
      {
        _mp.FacebookLoginCancelled();
      }
      else if (_init)
      {
        _init.FacebookLoginError();
      }
      Debug.Log("Not logged in");
    }
  }

  /// <summary>
  /// _hasUserLogged is set and the event is raised before either Graph reply arrives, so listeners
  /// can see a login while the name and picture are still unset.
  /// </summary>
  private void LoginAction()
  {
    FB.API("/me/picture?type=large&redirect=false", HttpMethod.GET, RequestPictureCallback);

    FB.API("/me?fields=id,first_name", HttpMethod.GET, GetNameCallback);

    _hasUserLogged = true;

    //Adding analytics for debug session
    Dictionary<string, object> parameters = new Dictionary<string, object>();
    parameters["fb_content_id"] = "user_login";
    parameters["fb_description"] = "User login";
    parameters["fb_success"] = "1";
    FB.LogAppEvent("fb_mobile_complete_registration", null, parameters);

    if (friends != null)
    {
      friends.CleanFriends();
    }

    // The menu panel takes priority over the Home panel; only one of them is notified.
    if (_mpManager)
    {
      _mpManager.GuestButton();
    }
    else if (_mp)
    {
      _mp.FacebookLogin(0);
    }

    DataSaveManager.LoggedType = 2;
    DataSaveManager.SaveData();

    if (onFacebookLogin != null)
      onFacebookLogin(true);
  }

  /// <summary>
  /// With redirect=false the picture endpoint returns JSON whose data.url holds the image address,
  /// which GetProfilePicWeb then downloads; on failure the URL is cleared, so GetPictureURL returns
  /// empty.
  /// </summary>
  private void RequestPictureCallback(IGraphResult result)
  {
    if (string.IsNullOrEmpty(result.Error) && !result.Cancelled)
    {
      IDictionary picture;
      picture = result.ResultDictionary["data"] as IDictionary;
      localPictureURL = picture["url"] as string;
      StartCoroutine(GetProfilePicWeb(localPictureURL));
    }
    else
    {
      localPictureURL = string.Empty;
    }
  }

  /// <summary>
  /// Failure stores an empty string, not null, so GetFBName then returns empty instead of the
  /// multiplayer name.
  /// </summary>
  private void GetNameCallback(IGraphResult result)
  {
    if (string.IsNullOrEmpty(result.Error) && !result.Cancelled)
    {
      facebookName = result.ResultDictionary["first_name"] as string;
      if (_mp)
      {
        _mp.FacebokNameLoaded(facebookName);
      }
    }
    else
    {
      facebookName = string.Empty;
    }
  }

  internal bool FriendListUpdated()
  {
    return _friendListUpdated;
  }

  internal void FriendListState(bool state)
  {
    _friendListUpdated = state;
  }

  /// <summary>
  /// Called after a friend is selected but has already loaded its data prior. Activates friend profile panel on the menu
  /// </summary>
  internal void FriendAlreadyLoaded()
  {
    frUI.FriendProfileLoaded(ref friends.friendFullData);
  }

  /// <summary>
  /// On success the queue is not advanced here; only the error branch calls FriendPictureReceived,
  /// so the next ID waits for a call to it from elsewhere.
  /// </summary>
  private void FriendPictureCallback(IGraphResult result)
  {
    if (string.IsNullOrEmpty(result.Error) && !result.Cancelled)
    {
      IDictionary picture;
      picture = result.ResultDictionary["data"] as IDictionary;
      friendPictureURL = picture["url"] as string;
      StartCoroutine(PlayFabHandler.Instance.friends.FriendPicture(photoIDqueue.Peek(), friendPictureURL));
    }
    else
    {
      FriendPictureReceived();
    }
  }

  /// <summary>
  /// Needs a non-empty queue, since Queue.Dequeue throws InvalidOperationException when empty.
  /// </summary>
  public void FriendPictureReceived()
  {
    photoIDqueue.Dequeue();

    if (photoIDqueue.Count > 0)
    {
      string photoID = photoIDqueue.Peek();
      FB.API("/" + photoID + "/picture?type=large&redirect=false", HttpMethod.GET, FriendPictureCallback);
    }
  }

  /// <summary>
  /// Waits for the download; a null texture clears the stored URL and tells the Home panel that the
  /// picture failed.
  /// </summary>
  private IEnumerator GetProfilePicWeb(string url)
  {
    WWW www = new WWW(url);
    yield return www;

    if (www.texture != null)//set profile picture
    {
      profilePic = www.texture;
      if (_mp)
      {
        _mp.FacebookPicLoaded(true);
      }
    }
    else
    {
      localPictureURL = string.Empty;
      if (_mp)
      {
        _mp.FacebookPicLoaded(false);
      }
    }
  }

  /// <summary>
  /// Reads the SDK's current token, so call it only while logged in.
  /// </summary>
  internal string GetCurrentAccessToken()
  {
    return AccessToken.CurrentAccessToken.TokenString;
  }

  /// <summary>
  /// Friend data is cleared in both the UI and the manager before the SDK logout; then the login
  /// state is reset and false is raised.
  /// </summary>
  public void FBLogOut()
  {
    if (frUI != null)
    {
      frUI.CleanFriends();
    }
    if (friends != null)
    {
      friends.CleanFriends();
    }
    FB.LogOut();
    if (_mp != null)
    {
      _mp.FacebookPicUnloaded();
    }
    _hasUserLogged = false;
    DataSaveManager.LoggedType = 1;
    DataSaveManager.SaveData();
    if (onFacebookLogin != null)
      onFacebookLogin(false);
  }

  public Texture2D GetProfilePic()
  {
    return profilePic;
  }

  /// <summary>
  /// A request error passes null to SetFriendData; the UI is refreshed either way.
  /// </summary>
  internal void FriendDataAnswer(WWW www)
  {
    if (www.error == null)
    {
      friends.SetFriendData(www.text);
    }
    else
    {
      friends.SetFriendData(null);
    }
    frUI.FriendProfileLoaded(ref friends.friendFullData);
  }

  /// <summary>
  /// facebookName stays null until a name callback runs, so until then the multiplayer name is
  /// returned.
  /// </summary>
  public string GetFBName()
  {
    if (facebookName != null)
    {
      return facebookName;
    }
    return MultiplayerParams.Instance.GetName();
  }

  public bool IsUserLogged()
  {
    if (FB.IsInitialized)
    {
      // Both the SDK session and this class's own login flag must agree.
      return FB.IsLoggedIn && _hasUserLogged;
    }
    return false;
  }

  public string GetPictureURL()
  {
    if (IsUserLogged())
    {
      return localPictureURL;
    }
    return string.Empty;
  }

  internal string GetFBId()
  {
    return AccessToken.CurrentAccessToken.UserId;
  }

  public void AppShare()
  {
    global::MacroAdsManager.Instance.noAdAfterOnPause = true;
    FB.LogAppEvent("App Share");
    Uri link = new Uri("https://play.google.com/store/apps/details?id=com.midevan.shootgoal");
    Uri image = new Uri("http://is4.mzstatic.com/image/thumb/Purple117/v4/ab/f3/dc/abf3dced-dd7c-644e-2bc5-448d599f385b/source/175x175bb.jpg");
    // A Spanish system language picks the Spanish note; every other language gets English.
    string note = (Application.systemLanguage == SystemLanguage.Spanish) ? "¡Juega ahora!" : "Play now!";
    FB.FeedShare("", link, note, "", "", image, "");
  }

  public void AppInvite()
  {
    global::MacroAdsManager.Instance.noAdAfterOnPause = true;
    string title = "Come play this great game!";

    // The list goes in the filters position of AppRequest, where "app_non_users" limits the dialog
    // to friends who don't use the app.
    List<object> excludeIds = new List<object>();
    excludeIds.Add("app_non_users");

    FB.AppRequest(title, null, excludeIds, null, null, null, "Invite friends", delegate (IAppRequestResult result)
    {
      Debug.Log(result.RawResult);
    });
  }

  internal void LogEvent(string eventName)
  {
    FB.LogAppEvent(eventName);
  }

  public void GetFriends()
  {
    FB.API("/me/friends?fields=first_name,id", HttpMethod.GET, RequestFriendsCallback);
  }

  /// <summary>
  /// A successful reply replaces the whole FriendsManager, dropping anything set earlier from
  /// PlayFab; a failure leaves the existing data and flag as they are.
  /// </summary>
  private void RequestFriendsCallback(IGraphResult result)
  {
    if (string.IsNullOrEmpty(result.Error) && !result.Cancelled)
    {
      friends = new FriendsManager();
      friends.ParseFriends(result.RawResult);
      _dataLoaded = true;
    }
  }

  internal bool HasFriendDataLoaded()
  {
    return _dataLoaded;
  }

  public void GetFriendsManager(out FriendsManager manager)
  {
    manager = friends;
  }

  /// <summary>
  /// "-1" marks a failed lookup; any other text counts as success.
  /// </summary>
  internal void SetFriendID(string text)
  {
    if (text != "-1")
    {
      _lastOpSucceeded = true;
    }
    else
      _lastOpSucceeded = false;
  }

  /// <summary>
  /// Records success whatever the index or text.
  /// </summary>
  internal void SetFriendBasicData(int friend_index, string text)
  {
    _lastOpSucceeded = true;
  }

  internal void FriendDataNotFound(int friend_index)
  {
    friends.FriendDataNotFound(friend_index);
    _lastOpSucceeded = false;
  }

  internal bool HasLastOpSucceeded()
  {
    return _lastOpSucceeded;
  }

  /// <summary>
  /// The updated flag is cleared before refilling; callers set it again through FriendListState.
  /// </summary>
  internal void FillFriendList()
  {
    _friendListUpdated = false;
    friends.FillFriendList();
  }
}
