/*
 * Lets the player settle a clash between the progress on this device and the save stored on
 * another PlayFab account that is being linked through Facebook. Activate subscribes to
 * PlayFabHandler events and shows a warning. The other account's save arrives through the
 * data-received event or through SetPlayFabData; it is parsed into four fields and shown beside
 * the local values. The player picks a side and confirms it in an erase warning, and ApplyChanges
 * then either copies the cloud save into DataSaveManager or pushes the local data to PlayFab
 * before relinking. FacebookAccountLinked closes the popups and runs the stored callback at most
 * once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;


public partial class AccountConflictComparer : MonoBehaviour
{
    public GameObject warningPopUp;
    public GameObject comparePopUp;
    public GameObject warningErasePopUp;
    public GameObject loadingCompareAccounts;
    public TextMeshProUGUI loadingCompareText;

    public TextMeshProUGUI localCoins, cloudCoins;
    public TextMeshProUGUI localGear, cloudGear;
    public TextMeshProUGUI localProgress, cloudProgress;
    public TextMeshProUGUI localLevel, cloudLevel;
    public GameObject noAdsLocal, noAdsCloud;
    public GameObject localInfo, cloudInfo, separador;

    /// <summary>
    /// True once the other account's save is in the four fields below; ContinueCompare uses it to
    /// choose between the loading indicator and the comparison.
    /// </summary>
    private bool _accountLoaded;
    /// <summary>
    /// Records which side the player chose. It starts false, so calling ApplyChanges without a
    /// prior SelectLocal takes the cloud branch.
    /// </summary>
    private bool localSelected;

    /*the other account's cloud save*/
    private PlayFabData data;
    private PlayFabGear gear;
    private PlayFabLevels levels;
    private PlayFabEnergy energy;

    /// <summary>
    /// Stores the callback for FacebookAccountLinked to run after a valid link. Each call adds one
    /// more subscription to each of the three events.
    /// </summary>
    public void Activate(LinkingEventDelegate callback)
    {
        onLinkingDone += callback;
        PlayFabHandler.onPlayerDataReceived += OtherAccountDataReceived;
        PlayFabHandler.onFacebookAccountLinked += FacebookAccountLinked;
        warningPopUp.SetActive(true);
        _accountLoaded = false;
    }

    private void OtherAccountDataReceived(Dictionary<string, string> accountData)
    {
        // Unsubscribes first, so only the first data message after Activate is treated as the
        // other account's save.
        PlayFabHandler.onPlayerDataReceived -= OtherAccountDataReceived;
        _accountLoaded = true;
        // The indexers for Gear, Levels and Energy throw KeyNotFoundException if Data is present
        // without them, so all four keys are expected together.
        if (accountData.ContainsKey("Data"))
        {
            data = JsonUtility.FromJson<PlayFabData>(accountData["Data"]);
            gear = JsonUtility.FromJson<PlayFabGear>(accountData["Gear"]);
            levels = JsonUtility.FromJson<PlayFabLevels>(accountData["Levels"]);
            energy = JsonUtility.FromJson<PlayFabEnergy>(accountData["Energy"]);
            UpdateUI();
        }
        else
        {
            Debug.Log("No game Data was saved in this account, overwritting with current account");
            // With nothing to compare, the link goes ahead at once and the comparison popup is
            // never filled.
            PlayFabHandler.Instance.LinkFacebook(FacebookManager.Instance.GetCurrentAccessToken(),true);
        }
    }

    /// <summary>
    /// Used by callers that already hold the other account's save: it fills the panel immediately
    /// and marks it loaded, so ContinueCompare skips the loading indicator.
    /// </summary>
    internal void SetPlayFabData(PlayFabData data, PlayFabGear gear, PlayFabLevels levels, PlayFabEnergy energy)
    {
        this.data = data;
        this.gear = gear;
        this.levels = levels;
        this.energy = energy;
        FillInfo();
        warningPopUp.SetActive(true);
        _accountLoaded = true;
    }

    /// <summary>
    /// Needs data, gear and levels to be set first. Counts are shown rather than contents: local
    /// gear is the sum of the three unlock lists, so 3 uniforms, 2 boots and 1 ball show as 6, and
    /// progress is the number of BestPerLevel entries.
    /// </summary>
    private void FillInfo()
    {
        UserData localUser = MultiplayerParams.Instance.localUser;
        localCoins.text = localUser.coin.ToString();
        cloudCoins.text = data.coin.ToString();

        localGear.text = (DataSaveManager.uniformsUnlocked.Count + DataSaveManager.bootsUnlocked.Count + DataSaveManager.ballsUnlocked.Count).ToString();
        cloudGear.text = gear.GetTotalGearUnlocked().ToString();

        localProgress.text = DataSaveManager.BestPerLevel.Count.ToString();
        cloudProgress.text = levels.BestPerLevel.Count.ToString();

        localLevel.text = "Level " + localUser.level.ToString();
        cloudLevel.text = "Level " + data.level.ToString();

        if (DataSaveManager.AdsOff)
        {
            noAdsLocal.SetActive(true);
        }
        else
        {
            noAdsLocal.SetActive(false);
        }

        // The cloud flag is numeric, and any nonzero value counts as ads removed.
        if (data.adsOff != 0)
        {
            noAdsCloud.SetActive(true);
        }
        else
        {
            noAdsCloud.SetActive(false);
        }

        localInfo.SetActive(true);
        cloudInfo.SetActive(true);
        separador.SetActive(true);
    }

    /// <summary>
    /// Runs when the data event arrives, possibly while the compare popup already shows the loading
    /// indicator, which it hides before filling the panel.
    /// </summary>
    private void UpdateUI()
    {
        loadingCompareAccounts.SetActive(false);
        loadingCompareText.gameObject.SetActive(false);
        FillInfo();
    }
    public void ContinueCompare()
    {
        warningPopUp.SetActive(false);
        // If the save hasn't arrived yet, the info panels stay hidden until UpdateUI runs.
        if (!_accountLoaded)
        {
            loadingCompareAccounts.SetActive(true);
            loadingCompareText.gameObject.SetActive(true);
            localInfo.SetActive(false);
            cloudInfo.SetActive(false);
        }
        else
        {
            loadingCompareAccounts.SetActive(false);
            loadingCompareText.gameObject.SetActive(false);
            localInfo.SetActive(true);
            separador.SetActive(true);
            cloudInfo.SetActive(true);
        }
        comparePopUp.SetActive(true);
    }

    /// <summary>
    /// Both selections only record the choice and ask for confirmation; nothing changes until
    /// ApplyChanges.
    /// </summary>
    public void SelectLocal()
    {
        localSelected = true;
        warningErasePopUp.SetActive(true);
    }

    public void SelectCloud()
    {
        localSelected = false;
        warningErasePopUp.SetActive(true);
    }

    public void CancelSelection()
    {
        warningErasePopUp.SetActive(false);
    }

    public void ApplyChanges(bool facebookLinked = true)
    {
        localInfo.SetActive(false);
        cloudInfo.SetActive(false);
        separador.SetActive(false);
        warningErasePopUp.SetActive(false);
        loadingCompareAccounts.SetActive(true);
        loadingCompareText.text = "Applying changes...";
        loadingCompareText.gameObject.SetActive(true);

        // Cloud chosen: replaces the local profile, energy, ads flag, level bests and gear with
        // the parsed save, keeps the Facebook name, then writes everything to disk.
        if (!localSelected)
        {
            UserData userDataToApply = new UserData(data);
            userDataToApply.name = FacebookManager.Instance.GetFBName();
            MultiplayerParams.Instance.SetUser(userDataToApply);
            DataSaveManager.lives = energy.energy.energy;
            DataSaveManager.maxLives = energy.energy.maxEnergy;
            DataSaveManager.energy = energy.energy.ToEnergyManager();
            DataSaveManager.AdsOff = data.adsOff != 0;
            // new List copies the values, so later edits to DataSaveManager's lists leave the
            // parsed cloud objects unchanged. unlockedGear slots 0, 1 and 2 hold uniforms, boots
            // and balls.
            DataSaveManager.BestPerLevel = new List<int>(levels.BestPerLevel);
            DataSaveManager.uniformsUnlocked = new List<int>(gear.unlockedGear[0].unlockedGear);
            DataSaveManager.bootsUnlocked = new List<int>(gear.unlockedGear[1].unlockedGear);
            DataSaveManager.ballsUnlocked = new List<int>(gear.unlockedGear[2].unlockedGear);
            DataSaveManager.SaveData();
            //If we're going to override the cloud progress with the local progress or we're currently not sending the cloud with facebook we can do a full Update on playfab.
        }
        else
        {
            // Local chosen: the device's data is pushed to PlayFab unchanged.
            PlayFabHandler.Instance.FullPlayerUpdate();
        }

        // Without a Facebook link no FacebookAccountLinked event follows, so the popup is closed
        // here and the home scene loads directly.
        if(facebookLinked)
            PlayFabHandler.Instance.LinkFacebook(FacebookManager.Instance.GetCurrentAccessToken(), true);
        else
        {
            comparePopUp.SetActive(false);
            StartCoroutine(GameObject.Find("Initializer").GetComponent<GameInitializer>().LoadHome());
        }

        // Runs on both branches, right after the link request or the home load has been started.
        MacroAdsManager.Instance.ShowInterstitialOnStart();
    }

    /// <summary>
    /// Unsubscribes on every outcome; the PlayFab update and the callback run only when the link
    /// succeeded.
    /// </summary>
    private void FacebookAccountLinked(bool valid)
    {
        comparePopUp.SetActive(false);
        warningPopUp.SetActive(false);
        loadingCompareAccounts.SetActive(false);
        PlayFabHandler.onFacebookAccountLinked -= FacebookAccountLinked;
        if (valid)
            PlayFabHandler.Instance.FullPlayerUpdate();
        if (valid && onLinkingDone != null)
        {
            onLinkingDone();
        }
        // Cleared even on failure, so the next Activate starts with only its own callback.
        onLinkingDone = null;
    }


    private event LinkingEventDelegate onLinkingDone;
}
