/*
 * Runs the versus screen shown during matchmaking. While enabled, it shows PhotonConnection status
 * events in the status text and cancel button, and plays matchmaking music, switching back to the
 * main music when disabled. SetFeePrize resets the step and gold values. Each UpdateWindow call
 * then moves one step forward: the first shows the opponent-found animation and the second
 * releases the coins. Reaching step 2 lets Update drain both fee displays, fill the pot up to the
 * prize, and then call mp.ReadyToLoadLevel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public partial class VSWindow : MonoBehaviour
{
    public Text StatusText, P1Level, P2Name, P2Level, P1Gold, P2Gold, JoinedGoldAmount;
    public Button CancelButton;
    public AudioSource mainAudioSource;
    public AudioClip matchMakingMusic, mainMusic;
    public Image P1Picture, P1Flag, P2Flag, GoldZone, LoadingCircle;
    public TopPannelInfo topPanel;
    public MultiplayerManagerV2 mp;
    public SFX sfx;
    public GameObject[] P1Pool, P2Pool;
    public Sprite[] CoinsStates;
    public float animSpeed = 1f;

    int step, fee, prize, CurrentPlayersGold, joinedGold, PlayersGold;
    float lerp;

    void OnEnable()
    {
        // Subscribing on enable and unsubscribing in OnDisable keeps the static event from calling
        // this window while it is disabled.
        PhotonConnection.updatedStatus += PhotonStatusUpdated;

        StatusText.text = "Connecting to the servers...";

        CancelButton.gameObject.SetActive(false);

        mainAudioSource.clip = matchMakingMusic;
        mainAudioSource.Play();

        P1Picture.sprite = topPanel.GetProfilePicture();
        P1Flag.sprite = topPanel.GetLocalFlag();
        P1Level.text = MultiplayerParams.Instance.GetCurrLevel().ToString();
    }

    void OnDisable()
    {
        PhotonConnection.updatedStatus -= PhotonStatusUpdated;

        // The check covers an audio source that Unity has already destroyed, for example while the
        // scene is unloading.
        if (mainAudioSource != null)
        {
            mainAudioSource.clip = mainMusic;
            mainAudioSource.Play();
        }
    }

    void PhotonStatusUpdated(string status, bool activeButton)
    {
        StatusText.text = status;
        CancelButton.gameObject.SetActive(activeButton);
    }

    /// <summary>
    /// Clears the cancel button's listeners, then after three seconds wires it to cancel the
    /// opponent search.
    /// </summary>
    IEnumerator FakeCancelEnable()
    {
        CancelButton.onClick.RemoveAllListeners();
        yield return new WaitForSeconds(3);
        CancelButton.onClick.AddListener(() => mp.CancelSearchOpponent());
    }

    // Update is called once per frame
    void Update()
    {
        // Runs only at step 2 while some fee is left. With fee 1000, prize 2000 and animSpeed 1,
        // after 0.5 s each side shows 500 and the pot shows 1000. A fee of 0 never starts the
        // animation.
        if (step == 2 && CurrentPlayersGold > 0)
        {
            lerp += Time.deltaTime * animSpeed;
            CurrentPlayersGold = Mathf.RoundToInt(Mathf.Lerp(fee, 0, lerp));
            joinedGold = Mathf.RoundToInt(Mathf.Lerp(0, prize, lerp));

            // Setting CurrentPlayersGold to 0 ends the outer condition, so ReadyToLoadLevel is
            // called once per run.
            if (CurrentPlayersGold <= 0)
            {
                CurrentPlayersGold = 0;
                joinedGold = prize;
                for (int i = 0; i < P1Pool.Length; i++)
                {
                    P1Pool[i].GetComponent<CoinMovingScript>().cantReset = true;
                    P2Pool[i].GetComponent<CoinMovingScript>().cantReset = true;
                }
                mp.ReadyToLoadLevel();
            }

            // PlayersGold equals the prize, so the sprite follows the pot's quarter: 500 of 2000
            // selects CoinsStates[1].
            if (joinedGold < PlayersGold * 0.25f)
            {
                GoldZone.sprite = CoinsStates[0];
            }
            if (joinedGold >= PlayersGold * 0.25f && joinedGold < PlayersGold * 0.5f)
            {
                GoldZone.sprite = CoinsStates[1];
            }
            if (joinedGold >= PlayersGold * 0.5f && joinedGold < PlayersGold * 0.75f)
            {
                GoldZone.sprite = CoinsStates[2];
            }
            if (joinedGold >= PlayersGold * 0.75f)
            {
                GoldZone.sprite = CoinsStates[3];
            }

            // "n0" shows group separators and no decimals, for example 1,000.
            P1Gold.text = CurrentPlayersGold.ToString("n0");
            P2Gold.text = CurrentPlayersGold.ToString("n0");
            JoinedGoldAmount.text = joinedGold.ToString("n0");
        }
    }

    IEnumerator WaitForCoin()
    {
        yield return new WaitForSeconds(0.2f);
        // Needs at least three coins in each pool, activated in pairs 0.2 s apart.
        P1Pool[0].gameObject.SetActive(true);
        P2Pool[0].gameObject.SetActive(true);
        yield return new WaitForSeconds(0.2f);
        P1Pool[1].gameObject.SetActive(true);
        P2Pool[1].gameObject.SetActive(true);
        yield return new WaitForSeconds(0.2f);
        P1Pool[2].gameObject.SetActive(true);
        P2Pool[2].gameObject.SetActive(true);
    }

    public void UpdateWindow(string oppName = "")
    {
        // The default empty name leaves the stored opponent unchanged.
        if (oppName != string.Empty)
        {
            UserData opp = new UserData();
            opp.name = oppName;
            MultiplayerParams.Instance.SetOpponent(opp);
        }

        if (step == 0)
        {
            StatusText.text = "Opponent found! \n Get ready!";
            CancelButton.gameObject.SetActive(false);
            LoadingCircle.gameObject.SetActive(false);
            StatusText.transform.position = CancelButton.transform.position;
            GetComponent<Animation>().Play();
            sfx.PlaySound(13);
        }
        else if (step == 1)
        {
            StartCoroutine(WaitForCoin());
            StatusText.gameObject.SetActive(false);
        }
        else if (step == 2)
        {
            Debug.Log("hehe");
        }

        // The step goes up after its branch runs, so the call that handles step 1 leaves it at 2,
        // which starts the animation in Update.
        step++;
        if (step == 2) // Prepara as variáveis para a animação do apostador
        {
            lerp = 0;
        }
    }

    public void SetFeePrize(int fee, int prize)
    {
        this.fee = fee;
        this.prize = prize;

        CurrentPlayersGold = fee;
        step = 0;

        P1Gold.text = fee.ToString("n0");
        P2Gold.text = fee.ToString("n0");

        // The pot's sprite thresholds are measured against the prize.
        PlayersGold = prize;

        JoinedGoldAmount.text = "0";
        joinedGold = 0;
    }

    internal void UpdateOpponentData()
    {
        UserData opponent = MultiplayerParams.Instance.opponent;
        P2Name.text = opponent.GetName();
        P2Level.text = opponent.GetLevel().ToString();
        P2Flag.sprite = topPanel.GetFlagSprite(opponent.GetFlag());
    }
}
