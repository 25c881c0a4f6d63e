/*
 * Runs a prize wheel. StartGirar spins the Girador transform, and a coroutine later marks it as
 * slowing. Every physics step, FixedUpdate turns the wheel's z angle into the index of the reward
 * under the pointer and refreshes the preview when that index changes. After the stop, GiveReward
 * either grants the reward or, on the premium wheel, asks ScriptShop to buy it, and
 * PremiumPurchaseDone then does the grant. A grant activates pieces under SmallDiamond, and
 * WaitForSwitch either plays the closing animation or resets the wheel for another spin.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public partial class RouletteScript : MonoBehaviour {
    /// <summary>
    /// Only a roulette flagged premium sets this in Awake, so it refers to the last premium one to
    /// wake.
    /// </summary>
    public static RouletteScript Instance;

    public bool premium;
    public Transform Girador;
    public int[] Rewards;
    public int[] RewardsTypes;  /*0 coins, 1 lives*/
    public Text RewardText;
    public Image RewardImage;
    public Text[] RewardsTexts;
    public Image[] RewardsImages;
    public Sprite[] ItemsSprites;
    public Image DotsL;
    public Image DotsR;
    public ShopScript ScriptShop;
    public GameObject CollectButton;
    public GameObject SpinButton;
    public Transform SmallDiamond;
    public Sprite Coin;
    public Sprite Heart;
    public Transform CoinTrans;
    public Transform HeartTrans;

    /// <summary>
    /// rew is recomputed every physics step, and OldRew keeps the previous value so the preview
    /// changes only when the sector changes.
    /// </summary>
    int rew;
    int OldRew;
    /// <summary>
    /// girando, parando and parado mean spinning, slowing and stopped. StartGirar accepts a spin
    /// only when all three are false, and after a spin only the premium branch of WaitForSwitch
    /// resets them.
    /// </summary>
    bool girando;
    bool parando;
    bool parado;
    bool collected;
    /// <summary>
    /// velocidadGiro is the target speed in degrees per physics step; actualgirospeed eases toward
    /// it, then toward zero.
    /// </summary>
    float velocidadGiro;
    float actualgirospeed;
    float fillDots;
    float RewToGive;


    private void Awake()
    {
        if (premium)
        {
            Instance = this;
        }
    }


    // Use this for initialization
    void Start () {        
        RewardText.text = Rewards[rew].ToString();

        if (!girando && !parando && !parado)
        {
            girando = false;
            parando = false;
            velocidadGiro = Random.Range(5, 10);
        }        

        for (int i = 0; i < Rewards.Length; i++)
        {
            // RewardsTexts, RewardsImages and ItemsSprites must have at least as many entries as
            // Rewards.
            RewardsTexts[i].text = Rewards[i].ToString("n0");
            RewardsImages[i].sprite = ItemsSprites[i];
        }

        InvokeRepeating("UpdateDots", 0.3f, 0.2f);
	}

    void UpdateDots()
    {
        // Runs every 0.2 s after a 0.3 s delay. The fill climbs 0.166, 0.332 … 0.996, reaches
        // 1.162 on the seventh tick and is reset to 0, so the eighth tick starts again at 0.166.
        fillDots += 0.166f;

        DotsL.fillAmount = fillDots;
        DotsR.fillAmount = fillDots;

        if(fillDots > 1)
        {
            fillDots = 0f;
        }
    }

    void FixedUpdate ()
    {
        // Divides the angle by the sector width. With 7 rewards a sector is about 51.4 degrees, so
        // 120 degrees gives 2.33, which rounds to 2.
        rew = Mathf.RoundToInt(Girador.transform.localEulerAngles.z / (360f / Rewards.Length));

        // An angle near 360, such as 350 (6.8), rounds to 7, which is the same sector as 0.
        if(rew == 7)
        {
            rew = 0;
        }

        if(rew != OldRew)
        {
            ChangeData();
            OldRew = rew;            
        }

        if (girando && !parando)
        {
            actualgirospeed = Mathf.Lerp(actualgirospeed, velocidadGiro, 0.5f);
            Girador.transform.localEulerAngles = new Vector3(0, 0, Girador.transform.localEulerAngles.z + actualgirospeed);
        }

        if (girando && parando)
        {
            // Slowing keeps 95% of the speed each step. From -10 it takes about 180 steps to pass
            // -0.001, and setting parado makes the reward animation play only once.
            actualgirospeed = Mathf.Lerp(actualgirospeed, 0, 0.05f);
            Girador.transform.localEulerAngles = new Vector3(0, 0, Girador.transform.localEulerAngles.z + actualgirospeed);

            if (actualgirospeed >= -0.001f && !parado)
            {
                parado = true;               
                RewardText.transform.parent.parent.GetComponent<Animation>().Play();             
            }
        }
    }


    public void StartGirar()
    {
        if (!girando && !parando && !parado)
        {
            girando = true;
            parando = false;
            // The speed is negative, so the stop check in FixedUpdate works because the speed
            // approaches zero from below.
            velocidadGiro = Random.Range(-5, -15);

            StartCoroutine(WaitForStop());
        }
    }

    public void GiveReward(bool premium)
    {
        if (!collected)
        {
            if (!premium)
            {
                // Each piece carries a tenth of the reward, but never less than 1: a reward of 250
                // gives 25 per piece, and a reward of 8 gives 1.
                if(Rewards[rew] <= 10)
                {
                    RewToGive = 1f;
                    GetSmallRewards();
                }
                else
                {
                    RewToGive = Rewards[rew] / 10f;
                    GetSmallRewards();
                }

                collected = true;

                StartCoroutine(WaitForSwitch(premium));
            }
            else if (premium)
            {
                // The premium path grants nothing here and leaves collected false.
                ScriptShop.BuyRoulette();
            }                      
        }       
    }

    public void PremiumPurchaseDone()
    {
        if (Rewards[rew] <= 10)
        {
            RewToGive = 1f;
            GetSmallRewards();
        }
        else
        {
            RewToGive = Rewards[rew] / 10f;
            GetSmallRewards();
        }

        StartCoroutine(WaitForSwitch(true));
    }   

    IEnumerator WaitForSwitch(bool Premium)
    {
        // Hiding the collect button first prevents a second press during the 2 s wait.
        CollectButton.gameObject.SetActive(false);

        yield return new WaitForSeconds(2f);        

        if (!Premium)
        {
            transform.parent.parent.parent.GetComponent<Animation>().Play();
        }
        else if (Premium)
        {     
            collected = false;
            RewardText.transform.parent.GetComponent<RectTransform>().offsetMax = new Vector2(0, 0);
            RewardText.transform.parent.GetComponent<RectTransform>().offsetMin = new Vector2(0, 0);
            RewardText.transform.parent.gameObject.SetActive(false);
            CollectButton.gameObject.SetActive(false);
            SpinButton.gameObject.SetActive(true);

            girando = false;
            parando = false;
            parado = false;
        }
    }


    void GetSmallRewards()
    {
        // Activates one piece per reward unit, up to the number of SmallDiamond children; any type
        // other than 0 is shown as a heart.
        int ToGive = Rewards[rew];

        int AvailableDiamonds = SmallDiamond.childCount;

        if (ToGive > AvailableDiamonds)
        {
            for (int i = 0; i < AvailableDiamonds; i++)
            {
                if(RewardsTypes[rew] == 0)
                {
                    SmallDiamond.GetChild(i).GetComponent<Image>().sprite = Coin;
                    SmallDiamond.GetChild(i).GetComponent<CoinRewIngame>().FinalPos = CoinTrans;
                    SmallDiamond.GetChild(i).GetComponent<CoinRewIngame>().IsLife = false;
                }
                else
                {
                    SmallDiamond.GetChild(i).GetComponent<Image>().sprite = Heart;
                    SmallDiamond.GetChild(i).GetComponent<CoinRewIngame>().FinalPos = HeartTrans;
                    SmallDiamond.GetChild(i).GetComponent<CoinRewIngame>().IsLife = true;
                }
                SmallDiamond.GetChild(i).GetComponent<CoinRewIngame>().RewToGive = Mathf.RoundToInt(RewToGive);
                SmallDiamond.GetChild(i).gameObject.SetActive(true);
            }
        }
        else
        {
            for (int i = 0; i < ToGive; i++)
            {
                if (RewardsTypes[rew] == 0)
                {
                    SmallDiamond.GetChild(i).GetComponent<Image>().sprite = Coin;
                    SmallDiamond.GetChild(i).GetComponent<CoinRewIngame>().FinalPos = CoinTrans;
                    SmallDiamond.GetChild(i).GetComponent<CoinRewIngame>().IsLife = false;
                }
                else
                {
                    SmallDiamond.GetChild(i).GetComponent<Image>().sprite = Heart;
                    SmallDiamond.GetChild(i).GetComponent<CoinRewIngame>().FinalPos = HeartTrans;
                    SmallDiamond.GetChild(i).GetComponent<CoinRewIngame>().IsLife = true;
                }
                SmallDiamond.GetChild(i).gameObject.SetActive(true);
                SmallDiamond.GetChild(i).GetComponent<CoinRewIngame>().RewToGive = Mathf.RoundToInt(RewToGive);
            }
        }
       
    }

    IEnumerator WaitForStop()
    {
        // The integer Random.Range excludes its maximum, so slowing starts after 2 to 5 whole
        // seconds.
        yield return new WaitForSeconds(Random.Range(2, 6));
        parando = true;
    }

    void ChangeData()
    {
        if(rew < 7 && rew >= 0)
        {
            RewardImage.sprite = ItemsSprites[rew];            
            RewardText.text = Rewards[rew].ToString("n0");
        }
    }
}
