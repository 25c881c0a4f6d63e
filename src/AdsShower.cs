/*
 * Shows rewarded and interstitial ads through MacroAdsManager. A rewarded request locks the button
 * and shows its feedback object until it is released by the completion callback, the incomplete
 * callback or a 15-second timeout in Update. Only the completion callback adds 500 coins and
 * pushes the updated user data.
 */
using UnityEngine;

public partial class AdsShower : MonoBehaviour
{
    public GameObject rewardedButtonFeedback;

    bool _rewardedClicked;
    bool initialized;
    float rewardedTime;

    void Start()
    {
        _rewardedClicked = false;

        if (initialized == false)
        {
            initialized = true;
        }
    }

    public void ShowVideo()
    {
        // Repeated presses are ignored while a rewarded request is still waiting for a result.
        if (_rewardedClicked == true)
            return;

        _rewardedClicked = true;
        rewardedTime = Time.time;

        rewardedButtonFeedback.SetActive(true);

        MacroAdsManager.Instance.ShowRewarded(OnAdComplete, OnAdIncomplete);
    }

    void OnAdComplete()
    {
        Debug.Log("Give moneys");
        MultiplayerParams.Instance.ModifyUserCoins(500);
        TopPannelInfo.UpdateCoins();

        PlayerDataUpdater.UpdateUserData();

        rewardedButtonFeedback.SetActive(false);
        _rewardedClicked = false;
    }

    void OnAdIncomplete()
    {
        rewardedButtonFeedback.SetActive(false);
        _rewardedClicked = false;
    }

    public void ShowInterstitial()
    {
        if (DataSaveManager.AdsOff == true)
            return;

        MacroAdsManager.Instance.ShowInterstitial();
    }

    public void ShowMediationTest()
    {

    }

    // Release the rewarded button if no ad result arrives in time
    private void Update()
    {
        if (_rewardedClicked == true)
        {
            // The timeout is counted from the rewardedTime set in ShowVideo, and no coins are
            // given when it runs out.
            if ((Time.time - rewardedTime) >= 15f)
            {
                Debug.Log("rewarded time out");
                _rewardedClicked = false;
                rewardedButtonFeedback.SetActive(false);
            }
        }
    }
}
