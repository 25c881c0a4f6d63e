/*
 * Animates a multiplayer match's money counters and its central coin pile. Play stores the targets
 * and starts WaitForCoin. That coroutine turns on pooled coin objects one at a time, 0.1 s apart,
 * with a direction set by the mode, and then arms the animation. Update then moves the three
 * displayed numbers from their current values toward the targets over about 1/animSpeed seconds
 * and changes the pile sprite each quarter of the way. When it finishes, the targets become the
 * new current values. Play assigns the targets in the same call that starts the coroutine, so no
 * Update reads them before they are set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class MultiplayerCoins : MonoBehaviour
{
    public CoinMovingScript[] P1Pool, P2Pool;
    public UnityEngine.UI.Text localMoney, oppMoney, totalBet;
    public UnityEngine.UI.Image coinsImg;
    public Sprite[] coinsSprites;
    public float animSpeed = 1f;

    /// <summary>
    /// caso picks the coroutine branch. The current fields hold the last finished values and the
    /// target fields hold the values being animated toward.
    /// </summary>
    int caso, currentLocal, currentOpp, currentBet, targetMoneyLocal, targetMoneyOpp, targetBet;
    float lerp;
    bool _betRaising, _animating;

    // Start is called before the first frame update
    void Start()
    {
        currentLocal = currentOpp = 0;
        // The bet counter starts at the match prize, not zero, so the first animation counts from
        // that amount.
        currentBet = MultiplayerParams.Instance.coinsPrize;
    }

    public void Play(int modo, int targetLocal, int targetOpp, int targetBet)
    {
        caso = modo;

        StartCoroutine(WaitForCoin());
        targetMoneyLocal = targetLocal;
        targetMoneyOpp = targetOpp;
        // Modes above 2 add to the running bet target (a target of 100 plus 50 gives 150), while
        // modes 0–2 replace it.
        if(modo > 2)
        {
            this.targetBet += targetBet;
        }
        else
        {
            this.targetBet = targetBet;
        }
    }

    IEnumerator WaitForCoin()
    {
        // Branches 0–2 set Reversed true and clear _betRaising, and branches 3–4 set Reversed
        // false and set _betRaising. Every loop counts to P1Pool.Length, even when it only uses
        // P2Pool, so P2Pool needs at least that many entries.
        switch (caso)
        {
            // Moedas Env. P2
            case 0:
                for (int i = 0; i < P1Pool.Length; i++)
                {
                    P2Pool[i].Reversed = true;
                    // The staggered waits delay the counters: with 5 coins the numbers start
                    // moving about 0.5 s after Play. A mode outside 0–4 matches no branch and
                    // starts the animation at once.
                    yield return new WaitForSeconds(0.1f);
                    P2Pool[i].gameObject.SetActive(true);
                    _betRaising = false;
                }
                break;
            // Moedas Env. P1 e P2
            case 1:
                for (int i = 0; i < P1Pool.Length; i++)
                {
                    P1Pool[i].Reversed = true;
                    P2Pool[i].Reversed = true;
                    yield return new WaitForSeconds(0.1f);
                    P1Pool[i].gameObject.SetActive(true);
                    P2Pool[i].gameObject.SetActive(true);
                    _betRaising = false;
                }
                break;
            // Moedas Env. P1
            case 2:
                for (int i = 0; i < P1Pool.Length; i++)
                {
                    P1Pool[i].Reversed = true;
                    yield return new WaitForSeconds(0.1f);
                    P1Pool[i].gameObject.SetActive(true);
                    _betRaising = false;
                }
                break;
            // Moedas Rec. P1
            case 3:
                for (int i = 0; i < P1Pool.Length; i++)
                {
                    P1Pool[i].Reversed = false;
                    yield return new WaitForSeconds(0.1f);
                    P1Pool[i].gameObject.SetActive(true);
                    _betRaising = true;
                }
                break;
            // Moedas Rec. P2
            case 4:
                for (int i = 0; i < P1Pool.Length; i++)
                {
                    P2Pool[i].Reversed = false;
                    yield return new WaitForSeconds(0.1f);
                    P2Pool[i].gameObject.SetActive(true);
                    _betRaising = true;
                }
                break;
        }

        // Resetting lerp here rather than in Play makes the counters start only after the last
        // coin has been activated.
        lerp = 0;
        _animating = true;
    }

    // Update is called once per frame
    void Update()
    {
        if (_animating)
        {
            // Anima a lerp das moedas e muda o sprite das moedas do centro
            lerp += Time.deltaTime * animSpeed;
            // Mathf.Lerp clamps its t to 0..1, so a lerp that overshoots on the last frame still
            // shows the target.
            localMoney.text = Mathf.RoundToInt(Mathf.Lerp(currentLocal, targetMoneyLocal, lerp)).ToString();
            oppMoney.text = Mathf.RoundToInt(Mathf.Lerp(currentOpp, targetMoneyOpp, lerp)).ToString();
            totalBet.text = Mathf.RoundToInt(Mathf.Lerp(currentBet, targetBet, lerp)).ToString();
            if (lerp >= 1)
            {
                _animating = false;

                // The exact targets are written and copied into the current fields so the next
                // Play starts from them.
                localMoney.text = targetMoneyLocal.ToString();
                oppMoney.text = targetMoneyOpp.ToString();
                totalBet.text = targetBet.ToString();

                currentLocal = targetMoneyLocal;
                currentOpp = targetMoneyOpp;
                currentBet = targetBet;
                return;
            }
            else if (lerp >= 0 && lerp <= 0.25)
            {
                if (_betRaising)
                {
                    if (currentBet == 0)
                    {
                        coinsImg.sprite = coinsSprites[0];
                    }
                    else
                    {
                        coinsImg.sprite = coinsSprites[1];
                    }
                }
                else
                {
                    coinsImg.sprite = coinsSprites[3];
                }
            }
            else if (lerp > 0.25 && lerp < 0.5f)
            {
                if (_betRaising)
                {
                    if (currentBet == 0)
                    {
                        coinsImg.sprite = coinsSprites[0];
                    }
                    else
                    {
                        coinsImg.sprite = coinsSprites[2];
                    }
                }
                else
                {
                    coinsImg.sprite = coinsSprites[2];
                }
            }
            else if (lerp >= 0.5f && lerp < 0.75f)
            {
                if (_betRaising)
                {
                    if (currentBet == 0)
                    {
                        coinsImg.sprite = coinsSprites[1];
                    }
                    else
                    {
                        coinsImg.sprite = coinsSprites[2];
                    }
                }
                else
                {
                    coinsImg.sprite = coinsSprites[1];
                }
            }
            else if (lerp > 0.75f)
            {
                if (_betRaising)
                {
                    if (currentBet == 0)
                    {
                        coinsImg.sprite = coinsSprites[1];
                    }
                    else
                    {
                        coinsImg.sprite = coinsSprites[3];
                    }
                }
                else
                {
                    coinsImg.sprite = coinsSprites[0];
                }
            }
        }
    }
}
