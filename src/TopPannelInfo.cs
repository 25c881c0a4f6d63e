/*
 * Keeps the top panel showing the player's name, coins, lives, level progress, flag, profile
 * picture and a countdown to the next life. UpdateIt reads the user from MultiplayerParams and the
 * lives from DataSaveManager and writes them into the UI. Start runs it once and then fills the
 * countdown. While the panel is enabled it listens for energy and Facebook login events. Update
 * polls the energy manager once a second while it recharges, which advances the heart animation
 * and the countdown. Static helpers find the panel in the scene so other code can refresh it
 * without holding a reference.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public partial class TopPannelInfo : MonoBehaviour 
{ 
    public static bool isIAPDialog;
    /// <summary>
    /// Set in Awake, but the static helpers below do not use it and search the scene instead.
    /// </summary>
    public static TopPannelInfo Instance;

    public SFX sfx;
    /// <summary>
    /// Holds the Time.time of the last CheckForRecharges call. Update compares against it to limit
    /// checks to one per second.
    /// </summary>
    private float _lastEnergyCheckTime;

    #region text
    public Text CoinsText;     
    public Text LivesText;     

    public Text NameText;      /*user name text*/
    public Text LevelText;     
    public Text ExpPercentText;  

    public Image PlayerPic;    
    public Image PlayerExpBar; /*value change with 1 being 100%*/
    public Image PlayerFlag;  
    public Sprite DefaultImage;

    public Text rechargeTimeText;
    public Image heartImage;
    /// <summary>
    /// Frame 0 is the full-lives heart. AnimateChargingHeart cycles frames 1 to 5, so the array
    /// needs at least six sprites.
    /// </summary>
    public Sprite[] heartAnim;

    EnergyManager energy;
    private int animStep;
    #endregion



    public Sprite[] flagSprites;
    UserData user;

    #region stuff
    private void Awake() 
    { 
        Instance = this; 
    }

    #endregion

    private void Start()
    {
        animStep = 1;

        // UpdateTimeText calls into energy whenever lives are below max, so it must be cached
        // before the call below.
        energy = DataSaveManager.energy;
        
        UpdateIt();

        UpdateTimeText();
    }

    #region Subscribe

    private void OnEnable()
    {
        EnergyManager.onEnergyGain += OnEnergyChanged;
        EnergyManager.onEnergySpent += OnEnergyChanged;

        FacebookManager.onFacebookLogin += OnFacebookLogin;
    }

    private void OnDisable()
    {
        EnergyManager.onEnergyGain -= OnEnergyChanged;
        EnergyManager.onEnergySpent -= OnEnergyChanged;

        FacebookManager.onFacebookLogin -= OnFacebookLogin;
    }
    #endregion

    public void OnEnergyChanged(int quantity, int time)
    {
        // OnEnable subscribes before Start caches energy, so an early event fetches it here first.
        if (energy == null)
            energy = DataSaveManager.energy;
        LivesText.text = DataSaveManager.lives.ToString() + "/" + DataSaveManager.maxLives.ToString();

        UpdateTimeText();
    }

    private void UpdateTimeText() 
    {
        if (DataSaveManager.lives < DataSaveManager.maxLives)
        {
            int seconds = energy.GetTimeToRecharge();
            int minutes = 0;
            string time = string.Empty;
            // Splits the seconds into minutes, for example 125 gives 2 minutes and 5 seconds,
            // shown as "2:05" by the padding branch below.
            while (seconds >= 60)
            {
                seconds -= 60;
                minutes++;
            }
            
            if (seconds < 10)
                time = minutes.ToString() + ":0" + seconds.ToString();
            else
                time = minutes.ToString() + ":" + seconds.ToString();

            rechargeTimeText.text = "Time left for next life: " + time;
        }
        else
        {
            rechargeTimeText.text = "You have full lives! Play some levels!";
            // Resets the heart to its resting frame so it does not stay on a charging frame.
            heartImage.sprite = heartAnim[0];
        }
    }
    #region Facebook

    private void OnFacebookLogin(bool valid)
    {
        // Only a failed login changes the picture here. A successful one leaves it for
        // FacebookPicLoaded.
        if(!valid)
            PlayerPic.sprite = DefaultImage;
    }

    #endregion

    public static void UpdateBar()
    {
        
        // Refreshes the first active TopPannelInfo found. If none exists, the call dereferences
        // null.
        FindObjectOfType<TopPannelInfo>().UpdateIt();
    }

    public void UpdateIt()
    {
        MultiplayerParams.Instance.GetUser(out user);

        #region set name
        // set the user name if exist
        NameText.text = user.GetName();
        // or set Player if not
        if (string.IsNullOrEmpty(NameText.text))
            NameText.text = "Player";
        #endregion

        #region Coins and Lives
        // "n0" adds group separators and drops decimals, for example 12345 becomes "12,345" under
        // an en-US culture.
        CoinsText.text = this.user.GetCoin().ToString("n0");
        LivesText.text = DataSaveManager.lives + "/" + DataSaveManager.maxLives;
        #endregion

        #region PlayerLevelAndFlag
        LevelText.text = this.user.GetLevel().ToString();
        PlayerExpBar.fillAmount = this.user.GetLevelProgress();
        // A progress of 0.437 becomes 43.7, then "44%".
        ExpPercentText.text = (this.user.GetLevelProgress() * 100).ToString("0") + "%";
        // The flag value is used directly as an index, so it must lie within flagSprites.
        PlayerFlag.sprite = flagSprites[this.user.GetFlag()];
        #endregion

        #region Profile Pic
        if (FacebookManager.Instance.IsUserLogged())
        {
            // If the picture is not ready yet, the current sprite stays until FacebookPicLoaded
            // replaces it.
            if (FacebookManager.Instance.IsProfilePicReady())
                PlayerPic.sprite = FacebookManager.Instance.GetProfilePic().ToSprite();
        }
        else
        {
            this.PlayerPic.sprite = this.DefaultImage;
        }
        #endregion
        UpdateLifeNow();
    }
    
    /// <summary>
    /// Forces a recharge check, restarts the one-second throttle, then redraws the whole panel.
    /// </summary>
    public void UpdateEnergy()
    {
        if (energy != null)
        {
            energy.CheckForRecharges();
            _lastEnergyCheckTime = Time.time;
        }
        else
        {
            energy = DataSaveManager.energy;
            energy.CheckForRecharges();
            _lastEnergyCheckTime = Time.time;
        }    

        UpdateIt();
    }

    internal Sprite GetProfilePicture()
    {
        return this.PlayerPic.sprite;
    }

    public static void UpdateCoins()
    {
        // Finds the panel by hierarchy path, so it only works when an active TopPannel sits under
        // an active root Canvas.
        GameObject.Find("Canvas/TopPannel").GetComponent<TopPannelInfo>().UpdateCoinsNow();
    }

    public void UpdateCoinsNow()
    {
        // Unity's bool conversion is false when no SFX is assigned or it has been destroyed.
        if (sfx)
        { sfx.PlaySound(2); }
        MultiplayerParams.Instance.GetUser(out user);
        this.CoinsText.text = this.user.GetCoin().ToString("n0");
    }

    public static void UpdateLife()
    {
        GameObject.Find("Canvas/TopPannel").GetComponent<TopPannelInfo>().UpdateLifeNow();
    }
    public static void CloseRemoveAds()
    {
        // GameObject.Find skips inactive objects, so a window that is already hidden returns null
        // and is ignored.
        GameObject removeAds = GameObject.Find("Canvas/NoAdsWindow");
        if (removeAds != null)
        {
            removeAds.SetActive(false);
        }
    }

    public void UpdateLifeNow()
    {
        LivesText.text = DataSaveManager.lives + "/" + DataSaveManager.maxLives;
    }

    public void SendEventHit(string EventName, Dictionary<string, string> Dic)
    {
        Debug.Log("Event Sent : " + EventName + "  " + Dic);
    }

    public void SendButtonNoLifesHit(string ButtonName)
    {
        // Logs only when no lives remain. The dictionary keys keep their trailing colon and space.
        if (DataSaveManager.lives == 0)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("Scene: ", SceneManager.GetActiveScene().name);
            dic.Add("Button: ", ButtonName);
            SendEventHit("ButtonNoLifes", dic);
        }
    }


    internal string GetName()
    {
        return this.NameText.text;
    }

    internal string GetProgress()
    {
        return this.ExpPercentText.text;
    }

    internal float GetLevelProgress()
    {
        return this.PlayerExpBar.fillAmount;
    }

    internal string GetLevel()
    {
        return this.LevelText.text;
    }

    internal Sprite GetLocalFlag()
    {
        return this.PlayerFlag.sprite;
    }

    internal Sprite GetFlagSprite(int spriteIndex)
    {
        return this.flagSprites[spriteIndex];
    }

    internal void FacebookPicLoaded()
    {
        PlayerPic.sprite = FacebookManager.Instance.GetProfilePic().ToSprite();
    }

    internal void FacebookPicUnloaded()
    {
        PlayerPic.sprite = this.DefaultImage;
    }

    public Sprite GetDefaultProfileSprite()
    {
        return this.DefaultImage;
    }

    void Update()
    {
        if (energy != null)
        {
            if (energy.IsRecharging())
            {
                // Time.time is in scaled seconds, so the check and the animation run at most once
                // per second.
                if (Time.time - _lastEnergyCheckTime >= 1)
                {
                    energy.CheckForRecharges();
                    _lastEnergyCheckTime = Time.time;
                    AnimateChargingHeart();
                    UpdateTimeText();
                }
            }
        }
    }
    void AnimateChargingHeart()
    {
        animStep++;
        // animStep starts at 1 and is incremented before use, so the frames go 2, 3, 4, 5, 1, 2
        // and frame 0 is never shown here.
        if (animStep > 5)
            animStep = 1;
        heartImage.sprite = heartAnim[animStep];
    }

    
}   
