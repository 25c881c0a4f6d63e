/*
 * Drives the main menu's window navigation: it records which panel is showing in a status value,
 * maps the Escape key to a close or back action for that status, and switches Animator bools to
 * move between the Campaign and Online modes. The status is set by the open methods, by the
 * bottom-bar icon number and by CheckStatus, which reads it back from whichever entry of
 * AllWindows is active. Closing a window plays a close clip, then deactivates the window after 0.4
 * seconds and refreshes the status. At start-up it also handles a return from an online match, the
 * once-a-day roulette, the rate prompt countdown, the remove-ads panel and rewarded ads that grant
 * a life.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;
using Facebook.Unity;
using UnityEngine.Purchasing;
using Firebase.Analytics;

public partial class AnimatorControler : MonoBehaviour
{
    // SHOP and RULETA first: a bottom-bar icon number is cast to STATUS.
    public enum STATUS { SHOP, RULETA, ONLINE, MAIN, CUSTOMIZATION, STATISTICS, DETAILS, CHECKPOINT, FACEBOOK, FRIENDPROFILE, NONE, MATCHMAKING, SETTINGS, CHALLENGESELECT }

    public GameObject[] AllWindows;
    public GameObject panelRemoveAds;
    public GameObject RateWwindow;
    public GameObject exitWindow;
    public GameObject shop;
    public GameObject ruletaWindow;
    public GameObject customization;
    public GameObject settingsWindow;
    public GameObject restorePurchase;
    public GameObject LivsButton;
    public GameObject FacebookButton;
    public GameObject _adFeedback;
    public Button GameModeButton;
    public RectTransform[] ButtonIcons;
    public Sprite[] GameModeButtonSprites;
    public MultiplayerManagerV2 mpManager;

    private STATUS current_status;
    private string previousWindow = string.Empty;
    private string lastGameMode = "Campaign";
    private bool _leftOnlineGame;
    private bool _adShowing;

    /// <summary>
    /// A JustLeftGame value of 1 means the menu was reached from an online match, so it opens in
    /// Online mode and clears the flag so that only this load sees it.
    /// </summary>
    private void Awake()
    {
        FirebaseAnalytics.SetCurrentScreen("Home",null);

        Application.targetFrameRate = 30;

        if (PlayerPrefs.HasKey("JustLeftGame"))
        {
            if (PlayerPrefs.GetInt("JustLeftGame") == 1)
            {
                _leftOnlineGame = true;
                PlayerPrefs.SetInt("JustLeftGame", 0);

                previousWindow = "Online";
                current_status = STATUS.ONLINE;

                // Shows the remove-ads panel after every third online game, e.g. at 3, 6 or 9
                // total games, and never at 0 or when ads are already off.
                if (MultiplayerParams.Instance.localUser.GetTotalGames() % 3 == 0 && MultiplayerParams.Instance.localUser.GetTotalGames() != 0 && !DataSaveManager.AdsOff)
                {
                    panelRemoveAds.SetActive(true);
                }
            }
            else
            {
                _leftOnlineGame = false;
            }
            // Counts every menu load once the key exists, whether or not the player came from an
            // online match.
            LevelScriptMenu.levelsDone++;
        }
        else
        {
            current_status = STATUS.MAIN;
            _leftOnlineGame = false;
        }       
    }


    /// <summary>
    /// Setting the countdown to 2 keeps CheckShowRate from reopening the prompt until Start has
    /// seen two new days.
    /// </summary>
    public void RateWindow()
    {
        DataSaveManager.daysToShowRate = 2;
        DataSaveManager.SaveData();
        MacroAdsManager.Instance.noAdAfterOnPause = true;
        Application.OpenURL(UDK.GetGameUrl());

        RateWwindow.SetActive(false);
    }

    internal void DetailsOpen()
    {
        current_status = STATUS.DETAILS;
    }

    internal void OpenMatchmaking()
    {
        current_status = STATUS.MATCHMAKING;
    }

    internal void OpenFacebook()
    {
        current_status = STATUS.FACEBOOK;
    }

    internal void SetNoneStatus()
    {
        current_status = STATUS.NONE;
    }



    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            BackButtonAction();
        }       
    }

    public void ExitAnswer(bool exit)
    {
        if (exit)
        {
            DataSaveManager.SaveData();
            Application.Quit();
        }
        else
        {
            exitWindow.SetActive(false);
        }
    }

    /// <summary>
    /// A status of NONE freezes the status until something sets it again; otherwise the loop has no
    /// break, so when several windows are active the one with the highest index decides the status.
    /// </summary>
    void CheckStatus()
    {
        if (current_status != STATUS.NONE)
        {
            for (int i = 0; i < AllWindows.Length; i++)
            {
                if (AllWindows[i].activeInHierarchy)
                {

                    if (i == 0)
                    {
                        current_status = STATUS.MAIN;
                    }
                    else if (i == 1)
                    {
                        current_status = STATUS.ONLINE;
                    }
                    else if (i == 2)
                    {
                        current_status = STATUS.CUSTOMIZATION;
                    }
                    else if (i == 3)
                    {
                        // The window indexes do not follow the enum order: index 3 is the roulette
                        // and index 4 the shop.
                        current_status = STATUS.RULETA;
                    }
                    else if (i == 4)
                    {
                        current_status = STATUS.SHOP;
                    }
                    else if (i == 5)
                    {
                        current_status = STATUS.STATISTICS;
                    }
                    else if (i == 6)
                    {
                        current_status = STATUS.DETAILS;
                    }
                    else if (i == 7)
                    {
                        current_status = STATUS.CHECKPOINT;
                    }
                    else if (i == 8)
                    {
                        current_status = STATUS.FACEBOOK;
                    }
                    else if (i == 9)
                    {
                        current_status = STATUS.FRIENDPROFILE;
                    }
                }
            }
        }
    }

    public void OpenStatistics()
    {
        current_status = STATUS.STATISTICS;
        AllWindows[5].GetComponent<PlayerPanel>().ShowProfile();
    }

    public void OpenSettings()
    {
        current_status = STATUS.SETTINGS;
    }

    public void OpenCheckPoint()
    {
        current_status = STATUS.CHECKPOINT;
    }

    public void OpenFriendProfile()
    {
        current_status = STATUS.FRIENDPROFILE;
    }

    public void OpenChallenge()
    {
        current_status = STATUS.CHALLENGESELECT;
    }

    /// <summary>
    /// Each case closes what belongs to the current status, and CheckStatus then reads the status
    /// back from the active windows. Windows closed with CloseWindow stay active for 0.4 more
    /// seconds, so their coroutine calls CheckStatus again once they are gone.
    /// </summary>
    void BackButtonAction()
    {
        Debug.Log(current_status);

        switch (current_status)
        {
            case STATUS.MAIN:

                exitWindow.SetActive(true);

                break;
            case STATUS.SHOP:

                CloseWindow(shop);
                
                break;
            case STATUS.RULETA:

                // The roulette closes only while its first child, the panel Start shows on a new
                // day, is inactive.
                if (!AllWindows[3].transform.GetChild(0).gameObject.activeInHierarchy)
                {
                    CloseRuleta(ruletaWindow);
                }


                break;
            case STATUS.CUSTOMIZATION:

                ChangeState(lastGameMode);
                ChangeIconSize(20);
                customization.SetActive(false);

                break;
            case STATUS.SETTINGS:

                settingsWindow.SetActive(false);

                break;
            case STATUS.ONLINE:

                // Pressing the mode button runs the listener set by ChangeOnlineButton, which
                // switches back to Campaign.
                GameModeButton.onClick.Invoke();
                
                GameObject.Find("UIScripts").GetComponent<FriendUI>().ReturnFromOnline();

                break;
            case STATUS.STATISTICS:

                CloseWindow(AllWindows[5]);

                break;
            case STATUS.DETAILS:

                CloseWindow(AllWindows[6]);

                break;
            case STATUS.CHECKPOINT:

                CloseWindow(AllWindows[7]);

                break;
            case STATUS.MATCHMAKING:
                // The search is cancelled only while no opponent has been found; after that,
                // Escape does nothing here.
                if (!PhotonConnection.Instance.UserFoundOpp())
                {
                    mpManager.CancelSearchOpponent();                    
                }
                break;
            case STATUS.FACEBOOK:
                CloseWindow(AllWindows[8]);
                mpManager.ExitFriendList();
                break;
            case STATUS.FRIENDPROFILE:
                
                CloseWindow(AllWindows[9]);
                mpManager.ExitFriendProfileView();

                break;
            case STATUS.CHALLENGESELECT:

                mpManager.CancelChallenge();

                break;

            default:
                break;
        }

        CheckStatus();
    }

    IEnumerator Start()
    {

        yield return new WaitForSeconds(0.5f);

        // Packs the date into one comparable integer as year*10000 + month*100 + day, so any
        // change of day gives a different value.
        int currDay = DateTime.Now.Year * 10000 + DateTime.Now.Month * 100 + DateTime.Now.Day;
        if(currDay != DataSaveManager.lastDay)
        {
            // On the first run of a new day the roulette window opens with its first child showing
            // and its second hidden, and the rate countdown drops by one but never below 0.
            LevelScriptMenu.Called = true;
            AllWindows[3].SetActive(true);
            AllWindows[3].transform.GetChild(0).gameObject.SetActive(true);
            AllWindows[3].transform.GetChild(1).gameObject.SetActive(false);
            DataSaveManager.lastDay = currDay;
            if (DataSaveManager.daysToShowRate > 0)
            {
                DataSaveManager.daysToShowRate--;
            }
            DataSaveManager.SaveData();
        }

        // Offers remove-ads after the first completed level and after every fourth, e.g. 4 or 8
        // but not 6, only when a level was just passed and ads are still on.
        if (DataSaveManager.completedlevels != 0 && DataSaveManager.completedlevels % 4 == 0
            && !DataSaveManager.AdsOff && LevelScriptMenu.LastLevelPassed > 0)
        {
            panelRemoveAds.SetActive(true);
        }
        else if(DataSaveManager.completedlevels == 1 && LevelScriptMenu.LastLevelPassed > 0
            && !DataSaveManager.AdsOff)
        {
            panelRemoveAds.SetActive(true);
        }
    }

    /// <summary>
    /// Each window name is also an Animator bool, and at most one of these bools is true at a time:
    /// the previous one is cleared before the new one is set. Calls are ignored while
    /// LevelScriptMenu.animating is set or when the requested bool is already true.
    /// </summary>
    public void ChangeState(string WindowName)
    {
        if (LevelScriptMenu.animating) return;

        LevelScriptMenu.Called = true;

        Animator menuAnimator = GetComponent<Animator>();
        if (!menuAnimator.GetBool(WindowName))
        {
            if (previousWindow != string.Empty)
                menuAnimator.SetBool(previousWindow, false);

            menuAnimator.SetBool(WindowName, true);

            // When coming back from an online match, the campaign window state is replayed from
            // its start once and the flag is cleared.
            if (_leftOnlineGame)
            {
                Debug.Log("ASDASDSA");
                _leftOnlineGame = false;
                menuAnimator.Play("CampaingWindow", -1, 0);
            }           

            previousWindow = WindowName;
        }
    }

    /// <summary>
    /// Shows only the window at the given index of AllWindows. A pending return from online forces
    /// index 1 and disconnects from Photon.
    /// </summary>
    public void ChangeStateEvent(int ActiveObject)
    {
        if (_leftOnlineGame)
        {
            ActiveObject = 1;
            PhotonNetwork.Disconnect();
        }

        for (int j = 0; j < AllWindows.Length; j++)
        {
            AllWindows[j].SetActive(false);
        }
        AllWindows[ActiveObject].SetActive(true);


    }

    /// <summary>
    /// An index outside ButtonIcons, such as the 20 used by the close methods, resets every icon to
    /// normal size with its highlight hidden. Icon 2, the game mode button, is never enlarged.
    /// </summary>
    public void ChangeIconSize(int Icon)
    {
        if (LevelScriptMenu.animating) return;

        for (int i = 0; i < ButtonIcons.Length; i++)
        {
            if (i != Icon)
            {
                ButtonIcons[i].localScale = new Vector3(1, 1, 1);
                ButtonIcons[i].anchoredPosition = new Vector2(0, 0);
                ButtonIcons[i].parent.GetChild(0).GetComponent<Image>().enabled = false;
            }
            else
            {
                if (Icon != 2)
                {
                    ButtonIcons[i].localScale = new Vector3(1.2f, 1.2f, 1.2f);
                    ButtonIcons[i].parent.GetChild(0).GetComponent<Image>().enabled = true;
                }
            }
        }

        if (Icon == 0)
        {
            shop.SetActive(true);
            restorePurchase.SetActive(false);
        }
        else if(Icon == 1)
        {
            ruletaWindow.SetActive(true);
        }

        // The icon number is cast to a status, so 0 means SHOP and 1 RULETA. While in Online mode
        // only icon 3 changes the status, to MAIN.
        if (current_status != STATUS.ONLINE)
        current_status = (STATUS)Icon;
        else if (Icon == 3) current_status = STATUS.MAIN;
    }

    /// <summary>
    /// CheckStatus runs first so the branch sees the window that is showing now. Both branches set
    /// NextScene to the other mode, so the button always switches away from the current one, and
    /// lastGameMode records the mode being left.
    /// </summary>
    public void ChangeOnlineButton(string NextScene)
    {
        GameModeButton.onClick.RemoveAllListeners();

        CheckStatus();
        Debug.Log(current_status);
        if (current_status != STATUS.ONLINE)
        {
            lastGameMode = "Campaign";
            ButtonIcons[2].GetComponent<Image>().sprite = GameModeButtonSprites[1];
            LivsButton.SetActive(true);
            FacebookButton.SetActive(false);
            current_status = STATUS.MAIN;
            NextScene = "Online";
        }
        else
        {
            lastGameMode = "Online";
            ButtonIcons[2].GetComponent<Image>().sprite = GameModeButtonSprites[0];
            LivsButton.SetActive(false);
            FacebookButton.SetActive(true);
            current_status = STATUS.ONLINE;
            NextScene = "Campaign";
        }

        GameModeButton.onClick.AddListener(() =>
        {
            ChangeState(NextScene);
        });

        Debug.Log("Changed to " + NextScene);

        CheckStatus();
    }

    public void CloseWindow(GameObject Window)
    {

        ChangeIconSize(20);
        // Swaps in the close clip; the coroutine puts the open clip back so the window animates
        // open the next time it is activated.
        Window.GetComponent<Animation>().clip = Window.GetComponent<Animation>().GetClip("LevelWindowClose");
        Window.GetComponent<Animation>().Play();
        StartCoroutine(WaitForWindowToClose(Window));
    }

    IEnumerator WaitForWindowToClose(GameObject Window)
    {
        yield return new WaitForSeconds(0.4f);
        Window.GetComponent<Animation>().clip = Window.GetComponent<Animation>().GetClip("LevelWindowAnim");
        Window.SetActive(false);
        CheckStatus();
    }

    /// <summary>
    /// Turns the mode button into a back button that returns to the Animator state of lastGameMode.
    /// </summary>
    public void ChangeToBackButton()
    {
        ButtonIcons[2].GetComponent<Image>().sprite = GameModeButtonSprites[2];
        GameModeButton.onClick.RemoveAllListeners();
        GameModeButton.onClick.AddListener(() =>
        {
            ChangeState(lastGameMode);
        });

    }

    void ta()
    {

        ChangeState(lastGameMode);
    }

    public void CloseRuleta(GameObject Window)
    {

        ChangeIconSize(20);
        Window.GetComponent<Animation>().clip = Window.GetComponent<Animation>().GetClip("LevelWindowClose");
        Window.GetComponent<Animation>().Play();
        StartCoroutine(WaitForRuletaClose(Window));
    }

    /// <summary>
    /// After the close clip, the roulette gets back its own clip, the player data is pushed and
    /// saved, and the CanvasGroup alpha is set back to 1 so the window is visible when it next
    /// opens.
    /// </summary>
    IEnumerator WaitForRuletaClose(GameObject Window)
    {
        yield return new WaitForSeconds(0.4f);
        Window.GetComponent<Animation>().clip = Window.GetComponent<Animation>().GetClip("RuletaSwitch");
        PlayerDataUpdater.UpdateUserData();
        DataSaveManager.SaveData();
        Window.SetActive(false);
        Window.GetComponent<CanvasGroup>().alpha = 1;
        CheckStatus();
    }

    public void OnlineButtonAnim()
    {
        GameModeButton.GetComponent<Animation>().Play();
    }

    /// <summary>
    /// Shows the prompt only once the day countdown reaches 0 and at least level 3 has been passed;
    /// setting it to 1 means one more new day must pass before it can show again.
    /// </summary>
    public void CheckShowRate()
    {
        if (DataSaveManager.daysToShowRate > 0 || LevelScriptMenu.LastLevelPassed < 3) return;

        RateWwindow.SetActive(true);
        DataSaveManager.daysToShowRate = 1;
    }

    public void CloseAllWindows()
    {
        foreach (GameObject window in AllWindows)
        {
            window.SetActive(false);
        }

        // An active Facebook button means ChangeOnlineButton set Online mode, so the online window
        // (index 1) is reopened instead of the main one (index 0).
        if (FacebookButton.activeInHierarchy)
            AllWindows[1].SetActive(true);
        else
            AllWindows[0].SetActive(true);

        CheckStatus();
    }

    /// <summary>
    /// _adShowing blocks a second request until one of the two callbacks clears it; each callback
    /// also hides the feedback overlay.
    /// </summary>
    public void RewardedVideo()
    {
        if (_adShowing) return;
        _adShowing = true;
        _adFeedback.SetActive(true);
        MacroAdsManager.Instance.ShowRewarded(OnAdComplete, OnAdIncomplete);
    }

    void OnAdComplete()
    {
        // A finished ad grants one life, then the energy, the saved data, the top panel and the
        // player data are refreshed.
        DataSaveManager.lives += 1;
        DataSaveManager.energy.UpdateEnergyFromManager();
        DataSaveManager.SaveData();
        TopPannelInfo.UpdateLife();
        PlayerDataUpdater.UpdateUserEnergy();
        _adShowing = false;
        _adFeedback.SetActive(false);
    }

    void OnAdIncomplete()
    {
        _adFeedback.SetActive(false);
        _adShowing = false;
    }
}
