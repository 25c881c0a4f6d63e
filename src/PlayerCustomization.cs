/*
 * Runs a character customization screen where the player previews skins, uniforms, boots and balls
 * on shared materials, compares the stats of the previewed combination against what is equipped,
 * and buys what is not owned. Two index sets are kept side by side: the current indices hold what
 * is equipped, read from playerEquipment, and the selected indices hold what is being previewed.
 * Start copies current into selected, and OnDisable copies it back and restores the materials, so
 * a preview that is left unbought is discarded. Tab buttons set currentView, which routes the
 * shared next and previous input to one cycler; every cycler except skin restarts the
 * comparison-bar coroutine and recomputes prices. BuySelected charges the total, unlocks and
 * equips each changed slot, then reloads current data and redraws bars and prices.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class PlayerCustomization : MonoBehaviour
{
    /// <summary>
    /// ClickedButton maps button indices 0 to 4 onto SKIN, UNIFORM, BOOTS, BALL and NAME;
    /// ChangeElementTexture only acts on SKIN, UNIFORM, BOOTS and BALL.
    /// </summary>
    public enum VIEWSTATUS { DEFAULT, SKIN, UNIFORM, BOOTS, BALL, NAME, DORSAL }

    /// <summary>
    /// Assigned in Awake, so if several instances exist, the one that woke last is kept.
    /// </summary>
    public static PlayerCustomization Instance;

    /// <summary>
    /// Tab buttons, indexed as in ClickedButton; each needs an Image on its first child, which is
    /// recoloured to show the pressed tab.
    /// </summary>
    public Button[] Buttonez;
    public GameObject Custom3DObjects;
    public Animator customAnimator;
    public CustomizationCamera customCam;
    public GameObject NameAndNumber;
    public GameObject NoCoinsPopUp;

    /// <summary>
    /// Writing mainTexture on these materials is what changes the previewed model; every renderer
    /// using a material shows the change.
    /// </summary>
    public Material piel;
    public Material camiseta;
    public Material pantalones;
    public Material calcetines;
    public Material botas;
    public Material pelota;
    /// <summary>
    /// Uniforms, pants and socks are read with the same gear index, so pants and socks must be at
    /// least as long as uniforms.
    /// </summary>
    public TextureHolder textureHolder;

    public PlayerEquipment playerEquipment;
    public GearManager gearManager;

    /// <summary>
    /// Three layers per stat: the current bar shows the equipped value (blue, or red when the
    /// preview is lower), the add bar shows a higher preview, and the less bar shows a lower one;
    /// all fills are stat divided by 100.
    /// </summary>
    public Image currentPowerFill;
    public Image currentAccFill;
    public Image currentEffectFill;
    public Image addPowerFill;
    public Image addAccFill;
    public Image addEffectFill;
    public Image lessPowerFill;
    public Image lessAccFill;
    public Image lessEffectFill;
    /// <summary>
    /// Only the current-bar animation uses this duration; the comparison animations run for a fixed
    /// 0.5 seconds.
    /// </summary>
    public float animDuration = 1f;
    public AnimationCurve barsAnimation = AnimationCurve.Linear(0f, 0f, 1f, 1f);

    public Text ballPriceText;
    public Text bootsPriceText;
    public Text equipPriceText;
    public Text totalPriceText;

    /// <summary>
    /// Previewed indices, changed by the cyclers and used for stats, prices and purchase.
    /// </summary>
    private int selectedSkin, selectedGear, selectedBoots, selectedBall;
    /// <summary>
    /// Equipped indices, refreshed from playerEquipment; OnDisable and the Clear methods reset the
    /// preview to these.
    /// </summary>
    private int currentSkin, currentGear, currentBoots, currentBall;
    private VIEWSTATUS currentView;
    /// <summary>
    /// Equipped stats as fractions from 0 to 1, set at the start of AnimateCurrentBars and used as
    /// the baseline for red or blue comparisons.
    /// </summary>
    private float currentPower, currentAcc, currentEffect;
    /// <summary>
    /// Each price is zero when its item is already owned, so totalPrice is what BuySelected will
    /// charge.
    /// </summary>
    private int ballPrice, bootsPrice, gearPrice, totalPrice;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        // Current indices must be loaded before they are copied into the selection below.
        LoadCurrentCharacterData();
        selectedSkin = this.currentSkin;
        selectedGear = this.currentGear;
        selectedBoots = this.currentBoots;
        selectedBall = this.currentBall;

        this.currentView = VIEWSTATUS.DEFAULT;
        // Paints the materials with the equipped items, so the preview starts from what the player
        // wears.
        this.LoadCharacterTextures();
        GetSelectedPrice();
        this.LoadCurrentStatBars();
        // Opens the skin tab, which also sets currentView and the camera for it.
        ClickedButton(0);

        ActivateRaycasts();
    }

    public void ActivateRaycasts()
    {
        for (int i = 0; i < Buttonez.Length; i++)
        {
            Buttonez[i].image.raycastTarget = true;
        }
    }

    private void OnEnable()
    {
        // OnDisable does not hide these objects again; it only resets the animator flag and the
        // camera.
        this.Custom3DObjects.SetActive(true);
    }

    private void OnDisable()
    {
        if (this.Custom3DObjects != null)
        {
            customAnimator.SetBool("girado", false);
            customCam.Reset();
        }

        // Restores the equipped textures, undoing any preview done while the screen was open.
        this.piel.mainTexture = this.textureHolder.skins[this.currentSkin];
        this.camiseta.mainTexture = this.textureHolder.uniforms[this.currentGear];
        this.pantalones.mainTexture = this.textureHolder.pants[this.currentGear];
        this.calcetines.mainTexture = this.textureHolder.socks[this.currentGear];
        this.botas.mainTexture = this.textureHolder.boots[this.currentBoots];
        this.pelota.mainTexture = this.textureHolder.balls[this.currentBall];

        // Discards the preview so that reopening the screen starts from the equipped items.
        selectedBall = currentBall;
        selectedSkin = currentSkin;
        selectedBoots = currentBoots;
        selectedGear = currentGear;

        ResetBarras();
        GetSelectedPrice();
        UpdatePrices();
    }

    /// <summary>
    /// Makes the comparison layers match the equipped values: each add bar is set equal to its
    /// current bar and each less bar is emptied, so no gain or loss is shown. It relies on
    /// currentPower and the other fractions set by AnimateCurrentBars.
    /// </summary>
    private void ResetBarras() 
    {
        currentPowerFill.fillAmount = currentPower;
        currentAccFill.fillAmount = currentAcc;
        currentEffectFill.fillAmount = currentEffect;
        currentPowerFill.color = new Color(0, 0.7f, 1, 1);
        currentAccFill.color = new Color(0, 0.7f, 1, 1);
        currentEffectFill.color = new Color(0, 0.7f, 1, 1);
        
        addPowerFill.fillAmount = currentPowerFill.fillAmount;
        lessPowerFill.fillAmount = 0;

        addAccFill.fillAmount = currentAccFill.fillAmount;
        addEffectFill.fillAmount = currentEffectFill.fillAmount;

        lessAccFill.fillAmount = 0;
        lessEffectFill.fillAmount = 0;
    }

    /// <summary>
    /// Each case turns the model back (the "girado" flag is true only for the NAME tab), sets the
    /// view and the camera, re-enables and whitens every tab icon, and then disables and darkens
    /// the pressed one. Only NAME shows the name and number panel. Values outside 0 to 4 are
    /// ignored.
    /// </summary>
    public void ClickedButton(int buttonint)
    {
        switch (buttonint)
        {
            case 0:
                customAnimator.SetBool("girado", false);
                ChangeView(VIEWSTATUS.SKIN);
                customCam.ChangeStatus(VIEWSTATUS.SKIN);

                for (int i = 0; i < Buttonez.Length; i++)
                {
                    Buttonez[i].interactable = true; 
                    Buttonez[i].transform.GetChild(0).GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
                }

                NameAndNumber.SetActive(false);
                Buttonez[0].interactable = false;
                Buttonez[0].transform.GetChild(0).GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.8f);

                break;
            case 1:
                customAnimator.SetBool("girado", false);
                ChangeView(VIEWSTATUS.UNIFORM);
                customCam.ChangeStatus(VIEWSTATUS.UNIFORM);

                for (int i = 0; i < Buttonez.Length; i++)
                {
                    Buttonez[i].interactable = true;
                    Buttonez[i].transform.GetChild(0).GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
                }

                NameAndNumber.SetActive(false);
                Buttonez[1].interactable = false;
                Buttonez[1].transform.GetChild(0).GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.8f);

                break;
            case 2:
                customAnimator.SetBool("girado", false);
                ChangeView(VIEWSTATUS.BOOTS);
                customCam.ChangeStatus(VIEWSTATUS.BOOTS);

                for (int i = 0; i < Buttonez.Length; i++)
                {
                    Buttonez[i].interactable = true;
                    Buttonez[i].transform.GetChild(0).GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
                }

                NameAndNumber.SetActive(false);
                Buttonez[2].interactable = false;
                Buttonez[2].transform.GetChild(0).GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.8f);
                break;
            case 3:
                customAnimator.SetBool("girado", false);
                ChangeView(VIEWSTATUS.BALL);
                customCam.ChangeStatus(VIEWSTATUS.BALL);

                for (int i = 0; i < Buttonez.Length; i++)
                {
                    Buttonez[i].interactable = true;
                    Buttonez[i].transform.GetChild(0).GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
                }

                NameAndNumber.SetActive(false);
                Buttonez[3].interactable = false;
                Buttonez[3].transform.GetChild(0).GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.8f);
                break;
            case 4:

                customAnimator.SetBool("girado", true);
                ChangeView(VIEWSTATUS.NAME);
                customCam.ChangeStatus(VIEWSTATUS.NAME);

                for (int i = 0; i < Buttonez.Length; i++)
                {
                    Buttonez[i].interactable = true;
                    Buttonez[i].transform.GetChild(0).GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
                }

                NameAndNumber.SetActive(true);
                Buttonez[4].interactable = false;
                Buttonez[4].transform.GetChild(0).GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.8f);
                break;
            default:
                break;
        }
    }

    public void ChangeView(VIEWSTATUS to)
    {
        currentView = to;
    }

    /// <summary>
    /// Copies the equipped indices only; textures and bars are not touched here.
    /// </summary>
    public void LoadCurrentCharacterData()
    {
        this.currentSkin = this.playerEquipment.GetCurrentSkin();
        this.currentGear = this.playerEquipment.GetCurrentUniform();
        this.currentBoots = this.playerEquipment.GetCurrentBoots();
        this.currentBall = this.playerEquipment.GetCurrentBall();
    }

    /// <summary>
    /// Pants and socks follow the uniform index, as a uniform is one set of three textures.
    /// </summary>
    public void LoadCharacterTextures()
    {
        this.piel.mainTexture = this.textureHolder.skins[this.currentSkin];
        this.camiseta.mainTexture = this.textureHolder.uniforms[this.currentGear];
        this.pantalones.mainTexture = this.textureHolder.pants[this.currentGear];
        this.calcetines.mainTexture = this.textureHolder.socks[this.currentGear];
        this.botas.mainTexture = this.textureHolder.boots[this.currentBoots];
        this.pelota.mainTexture = this.textureHolder.balls[this.currentBall];
    }

    private void LoadCurrentStatBars()
    {
        // Runs in parallel with any coroutine already running; only LoadAddedStatBars stops
        // coroutines.
        StartCoroutine(AnimateCurrentBars());
    }

    private void LoadAddedStatBars()
    {
        // Stops every coroutine on this behaviour, including a running current-bar animation, so
        // fast clicks leave bars at midway values and the next animation starts from those fill
        // amounts.
        StopAllCoroutines();
        StartCoroutine(AnimateAddedBars());
    }

    private void UpdatePrices()
    {
        // "n0" gives whole numbers with group separators for the current culture, e.g. 12500
        // becomes "12,500" in English cultures.
        this.ballPriceText.text = ballPrice.ToString("n0");
        this.bootsPriceText.text = bootsPrice.ToString("n0");
        this.equipPriceText.text = gearPrice.ToString("n0");
        // Recomputed here as well, so the total shown always matches the three parts just written.
        totalPrice = ballPrice + bootsPrice + gearPrice;
        this.totalPriceText.text = totalPrice.ToString("n0");
    }

    /// <summary>
    /// Fills the current bars from zero up to the equipped stats and stores those stats as
    /// fractions in currentPower, currentEffect and currentAcc. For example, with a power of 75, an
    /// animDuration of 1 and the default linear curve, the fill at 0.5 seconds is Lerp(0, 0.75,
    /// 0.5) = 0.375.
    /// </summary>
    private IEnumerator AnimateCurrentBars()
    {
        float startTime = Time.time;
        float targetPower = currentPower = playerEquipment.GetCurrentPower()/100f;
        float targetEffect = currentEffect = playerEquipment.GetCurrentEffect()/100f;
        float targetAccuracy = currentAcc = playerEquipment.GetCurrentAccuracy()/100f;
        currentPowerFill.color = new Color(0, 0.7f, 1, 1);
        currentAccFill.color = new Color(0, 0.7f, 1, 1);
        currentEffectFill.color = new Color(0, 0.7f, 1, 1);
        
        while (Time.time - startTime < this.animDuration)
        {
            float t = barsAnimation.Evaluate((Time.time - startTime)/animDuration);
            currentPowerFill.fillAmount = Mathf.Lerp(0, targetPower, t);
            currentAccFill.fillAmount = Mathf.Lerp(0, targetAccuracy, t);
            currentEffectFill.fillAmount = Mathf.Lerp(0, targetEffect, t);


            yield return new WaitForEndOfFrame();
        }

    }

    /// <summary>
    /// Over 0.5 seconds, moves barToSync from syncedBar's fill to targetSync, painting it blue, and
    /// then empties syncedBar.
    /// </summary>
    IEnumerator SyncBars(Image barToSync, Image syncedBar,float targetSync)
    {
        barToSync.color = new Color(0,0.7f, 1, 1);

        float startTime = Time.time;

        float baseValue = syncedBar.fillAmount;
        barToSync.fillAmount = syncedBar.fillAmount;

        while (Time.time - startTime < 0.5f)
        {
            float t = barsAnimation.Evaluate((Time.time - startTime) / 0.5f);
            barToSync.fillAmount = Mathf.Lerp(baseValue, targetSync, t);
            yield return new WaitForEndOfFrame();
        }

        syncedBar.fillAmount = 0;
        
    }

    /// <summary>
    /// Animates the previewed totals against the equipped ones. For each stat, a lower preview
    /// turns the current bar red, clears the add bar and animates the less bar; otherwise the
    /// current bar turns blue, the less bar is cleared and the add bar is animated.
    /// </summary>
    IEnumerator AnimateAddedBars()
    {
        float startTime = Time.time;
        float targetPower = GetSelectedPower()/100f;
        float targetEffect = GetSelectedEffect()/100f;
        float targetAccuracy = GetSelectedAccuracy()/100f;

        float basePower = addPowerFill.fillAmount;
        float baseEffect = addEffectFill.fillAmount;
        float baseAcc = addAccFill.fillAmount;

        Image targetPowerFill;
        Image targetEffectFill;
        Image targetAccFill;

        // Trace with an equipped power of 0.6: after ResetBarras the add fill is 0.6, so
        // previewing 0.4 animates the less bar from 0.6 to 0.4. A later preview of 0.3 finds the
        // add fill at 0, so it starts from the less fill and goes from 0.4 to 0.3. A preview of
        // 0.8 then animates the add bar from 0 to 0.8.
        if (targetPower < currentPower)
        {
            currentPowerFill.color = Color.red;
            targetPowerFill = lessPowerFill;

            if(addPowerFill.fillAmount == 0)
            {
                basePower = lessPowerFill.fillAmount;
            }

            addPowerFill.fillAmount = 0;
        }
        else
        {
            currentPowerFill.color = new Color(0, 0.7f, 1, 1);
            targetPowerFill = addPowerFill;
            lessPowerFill.fillAmount = 0;
        }

        if (targetEffect < currentEffect)
        {
            currentEffectFill.color = Color.red;
            targetEffectFill = lessEffectFill;

            if (addEffectFill.fillAmount == 0)
            {
                baseEffect = lessEffectFill.fillAmount;
            }

            addEffectFill.fillAmount = 0;
        }
        else
        {
            currentEffectFill.color = new Color(0, 0.7f, 1, 1);
            targetEffectFill = addEffectFill;
            lessEffectFill.fillAmount = 0;
        }

        if (targetAccuracy < currentAcc)
        {
            currentAccFill.color = Color.red;
            targetAccFill = lessAccFill;

            if (addAccFill.fillAmount == 0)
            {
                baseAcc = lessAccFill.fillAmount;
            }

            addAccFill.fillAmount = 0;
        }
        else
        {
            currentAccFill.color = new Color(0, 0.7f, 1, 1);
            targetAccFill = addAccFill;
            lessAccFill.fillAmount = 0;
        }


        // Each frame maps the elapsed fraction of 0.5 seconds through barsAnimation and lerps
        // every chosen bar from its base to its target.
        while (Time.time - startTime < 0.5f)
        {
            float t = barsAnimation.Evaluate((Time.time - startTime) / 0.5f);
            targetPowerFill.fillAmount = Mathf.Lerp(basePower, targetPower, t);
            targetEffectFill.fillAmount = Mathf.Lerp(baseEffect, targetEffect, t);
            targetAccFill.fillAmount = Mathf.Lerp(baseAcc, targetAccuracy, t);

            yield return new WaitForEndOfFrame();
        }

    }

    /// <summary>
    /// NAME, DORSAL and DEFAULT views do nothing here.
    /// </summary>
    public void ChangeElementTexture(bool forward)
    {
        switch (currentView)
        {
            case VIEWSTATUS.SKIN:
                ChangeSkinTexture(forward);
                break;
            case VIEWSTATUS.UNIFORM:
                ChangeGearTexture(forward);
                break;
            case VIEWSTATUS.BOOTS:
                ChangeBootsTexture(forward);
                break;
            case VIEWSTATUS.BALL:
                ChangeBallTexture(forward);
                break;
        }
    }

    /// <summary>
    /// Wraps around at both ends; with 4 skins, forward from 3 gives 0 and backward from 0 gives 3.
    /// Skin does not count toward stats or prices, so neither bars nor prices are refreshed.
    /// </summary>
    private void ChangeSkinTexture(bool forward)
    {
        if (forward)
        {
            if (selectedSkin + 1 == textureHolder.skins.Length)
            {
                selectedSkin = 0;
            }
            else
            {
                selectedSkin += 1;
            }
        }
        else
        {
            if (selectedSkin - 1 < 0)
            {
                selectedSkin = textureHolder.skins.Length - 1;
            }
            else
            {
                selectedSkin -= 1;
            }
        }

        this.piel.mainTexture = this.textureHolder.skins[selectedSkin];
    }

    public void ChangeGearTexture(bool forward)
    {
        if (forward)
        {
            // Wrapping is bounded by the uniforms length, while the same index is also used for
            // pants and socks.
            if (selectedGear + 1 == textureHolder.uniforms.Length)
            {
                selectedGear = 0;
            }
            else
            {
                selectedGear += 1;
            }
        }
        else
        {
            if (selectedGear - 1 < 0)
            {
                selectedGear = textureHolder.uniforms.Length - 1;
            }
            else
            {
                selectedGear -= 1;
            }
        }

        this.camiseta.mainTexture = this.textureHolder.uniforms[selectedGear];
        this.pantalones.mainTexture = this.textureHolder.pants[selectedGear];
        this.calcetines.mainTexture = this.textureHolder.socks[selectedGear];

        // The bars must be refreshed before the prices; both read the new selectedGear.
        LoadAddedStatBars();
        GetSelectedPrice();


    }

    public void ChangeBootsTexture(bool forward)
    {
        if (forward)
        {
            if (selectedBoots + 1 == textureHolder.boots.Length)
            {
                selectedBoots = 0;
            }
            else
            {
                selectedBoots += 1;
            }
        }
        else
        {
            if (selectedBoots - 1 < 0)
            {
                selectedBoots = textureHolder.boots.Length - 1;
            }
            else
            {
                selectedBoots -= 1;
            }
        }

        // Boots change power, effect and accuracy totals as well as the price, so both are
        // refreshed.
        this.botas.mainTexture = this.textureHolder.boots[selectedBoots];
        LoadAddedStatBars();
        GetSelectedPrice();
    }

    public void ChangeBallTexture(bool forward)
    {
        if (forward)
        {
            if (selectedBall + 1 == textureHolder.balls.Length)
            {
                selectedBall = 0;
            }
            else
            {
                selectedBall += 1;
            }
        }
        else
        {
            if (selectedBall - 1 < 0)
            {
                selectedBall = textureHolder.balls.Length - 1;
            }
            else
            {
                selectedBall -= 1;
            }
        }

        // The ball counts toward the stat totals and the price, like the uniform and boots.
        this.pelota.mainTexture = this.textureHolder.balls[selectedBall];

        LoadAddedStatBars();
        GetSelectedPrice();
    }

    /// <summary>
    /// Sums the power of the selected uniform, boots and ball, reusing one out variable for each
    /// lookup; e.g. 30 + 25 + 20 = 75, which AnimateAddedBars shows as 0.75.
    /// </summary>
    public int GetSelectedPower()
    {
        int finalPower = 0;
        Gear checkedGear;

        gearManager.GetUniform(selectedGear, out checkedGear);
        finalPower += checkedGear.GetPower();

        gearManager.GetBoots(selectedBoots, out checkedGear);
        finalPower += checkedGear.GetPower();

        gearManager.GetBall(selectedBall, out checkedGear);
        finalPower += checkedGear.GetPower();

        return finalPower;
    }

    public int GetSelectedEffect()
    {
        int finalEffect = 0;
        Gear checkedGear;

        gearManager.GetUniform(selectedGear, out checkedGear);
        finalEffect += checkedGear.GetEffect();

        gearManager.GetBoots(selectedBoots, out checkedGear);
        finalEffect += checkedGear.GetEffect();

        gearManager.GetBall(selectedBall, out checkedGear);
        finalEffect += checkedGear.GetEffect();

        return finalEffect;
    }

    public int GetSelectedAccuracy()
    {
        int finalAccuracy = 0;
        Gear checkedGear;

        gearManager.GetUniform(selectedGear, out checkedGear);
        finalAccuracy += checkedGear.GetAccuracy();

        gearManager.GetBoots(selectedBoots, out checkedGear);
        finalAccuracy += checkedGear.GetAccuracy();

        gearManager.GetBall(selectedBall, out checkedGear);
        finalAccuracy += checkedGear.GetAccuracy();

        return finalAccuracy;
    }

    /// <summary>
    /// Owned items cost 0. For example, with the uniform owned, a ball at 500 and boots at 1200,
    /// the total is 1700.
    /// </summary>
    private void GetSelectedPrice()
    {
        Gear checkedGear;

        gearManager.GetUniform(selectedGear, out checkedGear);
        gearPrice = (checkedGear.IsOwned()) ? 0 : checkedGear.GetPrice();
        gearManager.GetBall(selectedBall, out checkedGear);
        ballPrice = (checkedGear.IsOwned()) ? 0 : checkedGear.GetPrice();
        gearManager.GetBoots(selectedBoots, out checkedGear);
        bootsPrice = (checkedGear.IsOwned()) ? 0 : checkedGear.GetPrice();

        totalPrice = gearPrice + ballPrice + bootsPrice;
        UpdatePrices();
    }

    /// <summary>
    /// Reverts only the uniform slot to the equipped set and redraws bars and prices; boots and
    /// ball stay as previewed.
    /// </summary>
    public void ClearEquip()
    {
        this.selectedGear = this.currentGear;
        this.camiseta.mainTexture = this.textureHolder.uniforms[selectedGear];
        this.pantalones.mainTexture = this.textureHolder.pants[selectedGear];
        this.calcetines.mainTexture = this.textureHolder.socks[selectedGear];
        LoadAddedStatBars();
        GetSelectedPrice();

        UpdatePrices();
    }

    public void ClearBoots()
    {
        this.selectedBoots = this.currentBoots;
        this.botas.mainTexture = this.textureHolder.boots[selectedBoots];
        LoadAddedStatBars();
        GetSelectedPrice();

        UpdatePrices();
    }

    public void ClearBall()
    {
        this.selectedBall = this.currentBall;
        this.pelota.mainTexture = this.textureHolder.balls[selectedBall];
        LoadAddedStatBars();
        GetSelectedPrice();

        UpdatePrices();
    }

    public void BuySelected()
    {
        // A total of 0, when every selected item is owned, passes this check and charges nothing,
        // yet the unlock and equip steps below still run for changed slots.
        if (MultiplayerParams.Instance.GetCoins() >= totalPrice)
        {
            MultiplayerParams.Instance.ModifyUserCoins(-totalPrice);
            DataSaveManager.SaveData();

            Gear unlockedGear;
            Gear unlockedBoots;
            Gear unlockedBall;

            // Only slots whose selection differs from the equipped item are unlocked and equipped;
            // an unchanged slot is passed to EquipNewGear as null.
            if (selectedGear != currentGear)
            {
                gearManager.GetUniform(selectedGear, out unlockedGear);
                // Ownership is written under a key made from a prefix plus the item index, e.g.
                // "UnlockedUniform3", and is also recorded through DataSaveManager.
                PlayerPrefs.SetInt("UnlockedUniform" + selectedGear.ToString(), 1);
                unlockedGear.SetOwned();
                DataSaveManager.UnlockUniform(selectedGear);
            }
            else
            {
                unlockedGear = null;
            }

            if (selectedBoots != currentBoots)
            {
                gearManager.GetBoots(selectedBoots, out unlockedBoots);
                PlayerPrefs.SetInt("UnlockedBoots" + selectedBoots.ToString(), 1);
                unlockedBoots.SetOwned();
                DataSaveManager.UnlockBoots(selectedBoots);
            }
            else
            {
                unlockedBoots = null;
            }

            if (selectedBall != currentBall)
            {
                gearManager.GetBall(selectedBall, out unlockedBall);
                PlayerPrefs.SetInt("UnlockedBall" + selectedBall.ToString(), 1);
                unlockedBall.SetOwned();
                DataSaveManager.UnlockBall(selectedBall);
            }
            else
            {
                unlockedBall = null;
            }

            PlayerPrefs.Save();

            // Equipping comes before LoadCurrentCharacterData, so the reload picks up the newly
            // equipped indices.
            playerEquipment.EquipNewGear(unlockedGear, unlockedBoots, unlockedBall);

            customAnimator.SetTrigger("Compra");

            LoadCurrentCharacterData();

            LoadCurrentStatBars();
            GetSelectedPrice();
            UpdatePrices();

            // Returns the screen to the skin tab after a purchase.
            ClickedButton(0);
            TopPannelInfo.UpdateCoins();
            PlayerDataUpdater.UpdateUserGearAndCurrency();
        }
        else
        {
            // The no-coins popup appears only when something actually had a price.
            if (totalPrice != 0)
            {
                NoCoinsPopUp.gameObject.SetActive(true);
            }
        }
        
        // Runs after either branch, so a changed skin is equipped even when the purchase fails for
        // lack of coins.
        if (selectedSkin != currentSkin)
        {
            playerEquipment.EquipNewSkin(selectedSkin);
            currentSkin = selectedSkin;
        }
    }
}
