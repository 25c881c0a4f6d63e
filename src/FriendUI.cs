/*
 * Drives the friends screen: it shows the local player's profile, builds a scrollable list of
 * friend panels, opens a friend's stats, and handles incoming challenges and Facebook login
 * feedback. The list loads asynchronously. ShowFriendList or ShowMoreFriends starts a coroutine
 * that waits on the friends manager, and FriendDataLoaded then appends one panel per newly loaded
 * friend. The friendsShown and _friendDataLoaded fields are shared across these steps, so a list
 * that is already built is not rebuilt. A challenge flows from ShowChallengeNotification, which
 * stores the friend, to ShowChallengePanel, which picks and saves the mode, and then to
 * AcceptFriendGame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public partial class FriendUI : MonoBehaviour
{
    public RectTransform scrollParent;
    public GameObject friendPanelPrefab;
    public GameObject viewMorePrefab;
    public GameObject loading;
    public Text loadingText;
    public GameObject loadingFriend;
    public Text loadingProfile;

    public TopPannelInfo topPanel;
    public Image profilePic, myflag, myLevelProgress;
    public Text playerName, playerLevel, playerProgress;

    public GameObject friendNotif;
    public GameObject challengePanel;
    public Text friendNameText;
    public GameObject mode1, mode2, mode3;

    public GameObject friendProfile, statsObject;
    public Image profile, levelProgress;
    public Text friendName, level, currentExp, wongames, totalgames, winstreak, goals, totalshots, losegames, tiedgames;
    public Text winPercent, losePercent, tiePercent, goalStreak, goalsPercent, cup1, cup2, cup3;

    public GameObject friendListWindow, botBar, rewardAdd, settingsButton, backButton, _3DCamera;
    public Text selectModeText;
    public Button friendsButton;
    public Button backCustomButton;

    private AnimatorControler uiControler;
    private PlayFabFacebookFriend _playFriend;
    private FriendsManager friends;
    private GameObject viewMore;
    private RectTransform loadingLoaderLoadation;
    /// <summary>
    /// Number of friend panels created so far; it is also the index of the next friend to show.
    /// </summary>
    private int friendsShown;
    /// <summary>
    /// _loading keeps the spinner rotating in Update; _friendDataLoaded stops FriendDataLoaded from
    /// appending the same batch twice.
    /// </summary>
    private bool _loading, _friendDataLoaded;


    // Start is called before the first frame update
    void Start()
    {
        Init();
    }

    private void OnEnable()
    {
        // Without a Facebook login there is no friend data, so the error text is shown and every
        // list entry is removed. The loop runs backwards from the last child.
        if (!FacebookManager.Instance.IsUserLogged())
        {
            loadingFriend.SetActive(true);
            loadingProfile.text = "There has been an error loading friend data... Sorry!";

            for (int numCopies = scrollParent.childCount - 1; numCopies >= 0; numCopies--) //Removing copies and drop down
            {
                Destroy(scrollParent.GetChild(numCopies).gameObject);
            }
        }

        // Looked up on every enable, and Unity calls OnEnable before Start, so the controller is
        // already set by the time Init runs.
        uiControler = GameObject.Find("Canvas").GetComponent<AnimatorControler>();

    }

    internal void ShowChallengeNotification(PlayFabFacebookFriend playFabFacebookFriend)
    {
        // Stored so that ShowChallengePanel and AcceptFriendGame both act on this friend.
        _playFriend = playFabFacebookFriend;

        friendNotif.SetActive(false);

        friendNotif.transform.GetChild(0).GetComponent<Text>().text = playFabFacebookFriend.playerName + " has challenged you!";

        // Clearing earlier listeners stops repeated notifications from stacking several click
        // handlers on the same button.
        friendNotif.transform.GetChild(1).GetComponent<Button>().onClick.RemoveAllListeners();
       
        friendNotif.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(() => {

            ShowChallengePanel();

        });
        friendNotif.SetActive(true);

    }

    internal void ShowChallengePanel()
    {
        friendNameText.text = _playFriend.playerName;

        // A mode of 1 selects COPA1 and 2 selects COPA2; any other value falls through to COPA3.
        // Exactly one of the three mode objects stays active.
        if (_playFriend.GetMode()==1)
        {
            MultiplayerParams.Instance.SaveMPParameters(MultiplayerManager.MP_MODES.COPA1);

            mode1.SetActive(true);
            mode2.SetActive(false);
            mode3.SetActive(false);

        }
        else if (_playFriend.GetMode() == 2)
        {
            MultiplayerParams.Instance.SaveMPParameters(MultiplayerManager.MP_MODES.COPA2);

            mode1.SetActive(false);
            mode2.SetActive(true);           
            mode3.SetActive(false);

        }
        else
        {
            MultiplayerParams.Instance.SaveMPParameters(MultiplayerManager.MP_MODES.COPA3);
            mode1.SetActive(false);
            mode2.SetActive(false);
            mode3.SetActive(true);

        }

        challengePanel.SetActive(true);

    }

    public void AcceptFriendGame()
    {
        uiControler.CloseAllWindows();

        challengePanel.SetActive(false);

        // The friend is registered with the PlayFab friends handler and its join attempt is
        // started before the canvas multiplayer manager looks for an opponent with that friend.
        PlayFabHandler.Instance.friends.SetPlayFriend(_playFriend);
        _playFriend.TryJoinGame();

        GameObject.Find("Canvas").GetComponent<MultiplayerManagerV2>().FindOpponentWithFriend();
    }
    public void CancelFriendChallenge()
    {
        challengePanel.SetActive(false);

    }


    void Init()
    {
        if (friendsShown == 0)//If some friend has already been loaded, refresh current user info without resetting everything.
        {
            //Initial loading circle rotation stuff
            loadingLoaderLoadation = loading.transform.GetChild(0).GetComponent<RectTransform>();

            if (FacebookManager.Instance.IsUserLogged())
            {
                //Check facebook logging
                _loading = true;
                friendsShown = 0;
                loading.SetActive(true);
                loadingText.text = "Loading Friends Data...";
                _friendDataLoaded = false;
            }
        }

        //Profile picture stuff

        LoadOwnProfile();

    }

    void Update()
    {
        if (_loading)
            loadingLoaderLoadation.Rotate(Vector3.forward, Time.deltaTime * 300);
    }

    public void LoadOwnProfile()
    {
        // A logged-in user gets the Facebook picture, and only when one has been fetched;
        // otherwise the top panel's picture is used. Flag, name, level and progress always come
        // from the top panel.
        if (FacebookManager.Instance.IsUserLogged())
        {
            if (FacebookManager.Instance.GetProfilePic() != null)
            {
                profilePic.sprite = TextureToSprite.ToSprite(FacebookManager.Instance.GetProfilePic());
            }
        }
        else
        {
            profilePic.sprite = topPanel.GetProfilePicture();
        }

        myflag.sprite = topPanel.GetLocalFlag();
        playerName.text = topPanel.GetName();
        playerLevel.text = topPanel.GetLevel();
        playerProgress.text = topPanel.GetProgress();
        myLevelProgress.fillAmount = topPanel.GetLevelProgress();
  
    }

    public void ShowFriendList()
    {
        // An old "view more" button is removed first, so FriendDataLoaded can place a fresh one at
        // the end of the list.
        if (viewMore != null)
            Destroy(viewMore.gameObject);       

        Init();//Check if user is logged in.
               
        if (FacebookManager.Instance.HasAnyFriend())
        {
            // Panels already exist or data is loaded, so the spinner is only hidden and nothing is
            // rebuilt.
            if (_friendDataLoaded || (friendsShown != 0) )
            {
                loading.SetActive(false);
                _loading = false;

            }
            else
            {
                FacebookManager.Instance.GetFriendsManager(out friends);

                loading.SetActive(true);
                _loading = true;

                loadingText.gameObject.SetActive(true);
                loadingText.text = "Loading friends data...";

                // Requests every friend photo (-1), then polls the friends manager each frame
                // until it reports the friends as loaded.
                PlayFabHandler.Instance.friends.GetAllFriendsPhotos(-1);

                StartCoroutine(WaitForPlayFabFriendData());
           
            }

        }
        else
        {
            // With no friends the flag stays false, so a later call will try to load again.
            _friendDataLoaded = false;
            _loading = false;
            loading.SetActive(false);
            loadingText.text = "None of your friends play the game yet...\nInvite them now!";
        }
    }

    public void ShowMoreFriends()
    {

        if (FacebookManager.Instance.HasMoreFriends())
        {

            FacebookManager.Instance.GetFriendsManager(out friends);
            // The flag is cleared so that FriendDataLoaded appends the new batch when the
            // coroutine finishes.
            _friendDataLoaded = false;
            friends.PrepareToLoadMoreFriends();

            viewMore.SetActive(false);

            // Destruction is delayed by one second, so viewMore still exists below, where its
            // position places the loading text and spinner in its spot.
            Destroy(viewMore,1f);

            _loading = true;

            loadingText.text = "Loading more friend data...";
            loadingText.gameObject.SetActive(true);
            loadingText.GetComponent<RectTransform>().position = viewMore.GetComponent<RectTransform>().position;

            loading.SetActive(true);
            loading.GetComponent<RectTransform>().position = viewMore.GetComponent<RectTransform>().position;

            // Moves the spinner 10 units down from where the button was.
            loading.GetComponent<RectTransform>().Translate(0, -10, 0);

            StartCoroutine(WaitForFrienData());
        }
        

    }

    void FriendDataLoaded()
    {
        if (!_friendDataLoaded)
        {
            FacebookManager.Instance.GetFriendsManager(out friends);

            // Only friends beyond those already shown get panels. For example, with friendsShown
            // at 10 and 20 loaded friends, panels 10 to 19 are created and friendsShown ends at
            // 20.
            while (friendsShown < friends.CurrentLoadedFriends())
            {

                GameObject toClone = Instantiate(friendPanelPrefab, scrollParent);

                PlayFabFacebookFriend friend = friends.GetFriend(friendsShown);
                
                toClone.GetComponent<FriendPanel>().SetFriend(friend, friendsShown);

                // Links panel and friend both ways: the panel gets the friend and its index, and
                // the friend keeps its panel.
                friend.SetUI(toClone.GetComponent<FriendPanel>());

                toClone.GetComponent<RectTransform>().localScale = Vector3.one;
                toClone.GetComponent<RectTransform>().localPosition = Vector3.zero;

                friendsShown++;
            }

            // Instantiated after the friend panels, so the "view more" button is the last child of
            // the list.
            if (friends.HasMoreFriends())
            {
                GameObject toClone = Instantiate(viewMorePrefab, scrollParent);
                toClone.GetComponent<Button>().onClick.AddListener(ShowMoreFriends);

                toClone.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
                toClone.GetComponent<RectTransform>().localPosition = Vector3.zero;
                // A width of 0 and a height of 50 make the button 50 units tall.
                toClone.GetComponent<RectTransform>().sizeDelta = new Vector2(0, 50);
                viewMore = toClone;
            }

            ResizeToFit();

            loading.SetActive(false);
            loadingText.gameObject.SetActive(false);
            _loading = false;
            _friendDataLoaded = true;
        }
    }

    private void ResizeToFit()
    {
        if (friends.HasMoreFriends())
        {

        }
        else
        {
            // Once no more friends remain, the list's size delta is reset to zero.
            scrollParent.sizeDelta = new Vector2(0, 0);
        }
    }

    private void OnDestroy()
    {
        friends = null;
    }

    IEnumerator WaitForFrienData()
    {
        FacebookManager.Instance.GetFriendsManager(out friends);
        // Yields on the friend database request, so FriendDataLoaded runs only after it completes.
        yield return friends.GetFriendDBData();

        FriendDataLoaded();
    }

    IEnumerator WaitForPlayFabFriendData()
    {
        // Waits at least two frames before polling, then checks AreFriendsLoaded once per frame.
        yield return null;
        do
        {
            yield return null;
        }
        while (!friends.AreFriendsLoaded());

        FriendDataLoaded();
    }

    internal void CleanFriends()
    {
        _friendDataLoaded = false;
        friendsShown = 0;

         // Destroy takes effect at the end of the frame, so childCount stays fixed while this loop
         // runs and every child is reached.
         for (int i = 0; i < scrollParent.childCount; i++)
         {
             Destroy(scrollParent.GetChild(i).gameObject);
         }

         // Moves the loading text back to its default spot, since ShowMoreFriends may have moved
         // it onto the old "view more" button.
         loadingText.rectTransform.localPosition = new Vector3(0f, 115f, 0f);

    }

    public void ShowFriendProfile(int index)
    {
        Texture2D picture;
        friends.GetFriendPicture(index, out picture);
        profile.sprite = TextureToSprite.ToSprite(picture);

        friendName.text = friends.GetFriendName(index);

        // Placeholders stay visible, with the stats hidden behind the loading message, until
        // FriendProfileLoaded fills in the real values.
        level.text = "-";
        currentExp.text = "- / -";
        wongames.text = "-";
        totalgames.text = "-";
        winstreak.text = "-";
        goals.text = "-";

        loadingProfile.text = "Loading...";

        friendProfile.SetActive(true);
        statsObject.SetActive(false);
        loadingFriend.SetActive(true);
        
        WaitForProfile(index);

    }

    void WaitForProfile(int index)
    {
        // Requests the friend's stored data from the friends manager.
        friends.GetFriendData(index);
    }


    public void FriendProfileLoaded(ref UserData friend)
    {
        // A null friend leaves the stats hidden and replaces the loading message with an error.
        if (friend != null)
        {
            level.text = friend.GetLevel().ToString();
            totalshots.text = friend.GetTotalShots().ToString();
            levelProgress.fillAmount = friend.GetLevelProgress();
            // Progress is a fraction scaled to a percentage; 0.456 shows as "45.6%" and 0.05 as
            // "05.0%".
            currentExp.text = (friend.GetLevelProgress() * 100.0f).ToString("00.0") + "%";
            wongames.text = (friend.GetWonGames()).ToString();
            losegames.text = (friend.GetLoseGames()).ToString();
            tiedgames.text = (friend.GetTiedGames()).ToString();
            // N0 rounds to a whole number with group separators, so 66.7 becomes "67%".
            winPercent.text = ((friend.GetWinPercentage().ToString("N0"))) + "%";
            losePercent.text = ((friend.GetLosePercentage().ToString("N0"))) + "%";
            tiePercent.text = ((friend.GetTiedPercentage().ToString("N0"))) + "%";
            totalgames.text = friend.GetTotalGames().ToString();
            winstreak.text = friend.winstreak.ToString();

            goals.text = friend.goals.ToString();
            goalStreak.text = friend.goalstreak.ToString();
            goalsPercent.text = ((friend.GetGoalsPercent().ToString("N0"))) + "%";

            levelProgress.fillAmount = friend.GetLevelProgress();

            // Win counts for cups 0, 1 and 2 fill the three cup labels in order.
            cup1.text = friend.GetWinsCup(0).ToString();
            cup2.text = friend.GetWinsCup(1).ToString();
            cup3.text = friend.GetWinsCup(2).ToString();

            _loading = false;
            statsObject.SetActive(true);
            loadingFriend.SetActive(false);

        }
        else
        {
            loadingProfile.text = "There has been an error loading friend data... Sorry!";
        }
    }

    internal void CancelLoading()
    {
        _loading = false;
        loading.SetActive(false);
    }

    internal void RefreshFriendStatus()
    {
        FacebookManager.Instance.GetFriendsManager(out friends);
        // The child position i is passed as the friend index, so panels are matched to friends by
        // their order under scrollParent. Children without a FriendPanel, such as the "view more"
        // button, are skipped.
        for (int i = 0; i < scrollParent.childCount; i++)//Hack to ensure correct display of friend online status
        {
            Transform child = scrollParent.GetChild(i);

            if (child.GetComponent<FriendPanel>())
            {
                child.GetComponent<FriendPanel>().UpdateOnlineStatus(friends.IsFriendOnline(i));
            }
        }
    }

    internal void UserLoggingWithFacebook()
    {
        _loading = true;
        loading.SetActive(true);
        loadingText.text = "Checking existing Facebook account...";
        // Subscribed here and removed in OnFacebookAccountLinked, so each login attempt handles
        // only one link result.
        PlayFabHandler.onFacebookAccountLinked += OnFacebookAccountLinked;
    }

    internal void ErrorFacebookLogin()
    {
        loadingText.gameObject.SetActive(true);
        loadingText.text = "Sorry! There was an error logging with Facebook...";
        _loading = false;
        loading.SetActive(false);
    }

    internal void UpdateLoggingMessage(string message)
    {
        loadingText.text = message;
    }

    internal void FacebookPicLoaded()
    {
        profilePic.sprite = TextureToSprite.ToSprite(FacebookManager.Instance.GetProfilePic());
    }

    internal void FacebookPicUnloaded()
    {
        profilePic.sprite = topPanel.GetDefaultProfileSprite();

    }

    void OnFacebookAccountLinked(bool valid)
    {
        // Unsubscribes first, so later link events do not reach this handler again.
        PlayFabHandler.onFacebookAccountLinked -= OnFacebookAccountLinked;

        if (!valid)
        {
            uiControler.SetNoneStatus();
            // A failed link opens the account conflict comparer, which calls LinkingDone when it
            // finishes.
            GameObject.Find("AccountConflictComparer").GetComponent<AccountConflictComparer>().Activate(LinkingDone);
        }
        else
        {
            uiControler.OpenFacebook();
            Debug.Log("Facebook account successfully linked");
        }
    }

    void LinkingDone()
    {
        uiControler.OpenFacebook();
        // After linking, the top bar is refreshed and the friend list reloaded before the list
        // window is shown.
        TopPannelInfo.UpdateBar();
        ShowFriendList();
        friendListWindow.SetActive(true);
    }

    /// <summary>
    /// Switches to mode selection for a friend match: it hides the bottom bar, reward and settings
    /// controls, shows the back button and mode prompt, and disables the friends button.
    /// </summary>
    internal void ChallengeFriend()
    {
        uiControler.OpenChallenge();
        
        botBar.SetActive(false);
        rewardAdd.SetActive(false);
        settingsButton.SetActive(false);
        selectModeText.gameObject.SetActive(true);
        backButton.SetActive(true);
        friendListWindow.SetActive(false);
       

        friendsButton.enabled = false;

        // If the 3D camera view is open, clicking the custom back button closes it first.
        if(_3DCamera.activeInHierarchy)
        {
            backCustomButton.onClick.Invoke();
        }

    }

    public void CancelFriendMatch()
    {

        ReturnFromOnline();  
        friendListWindow.SetActive(true);

        // Leaving a friend match sets the matchmaker back to ranked games after the normal UI is
        // restored.
        PlayFabHandler.Instance.matchmaker.SetMatchType(MATCHTYPES.RANKED);
    }


    public void ReturnFromOnline()
    {
        botBar.SetActive(true);
        rewardAdd.SetActive(true);
        settingsButton.SetActive(true);
        selectModeText.gameObject.SetActive(false);
        friendsButton.enabled = true;
        backButton.SetActive(false);
    }

    void tw()
    {
        ShowChallengePanel();
    }

}
