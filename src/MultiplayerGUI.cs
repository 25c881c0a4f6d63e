/*
 * Drives the multiplayer match's on-screen state: connection and waiting messages, a pre-game
 * countdown, per-round score sprites, turn banners, the end-of-game verdict, retry and leave
 * prompts, and the emoticon chat bubbles. Most methods are called by the MultiplayerLevelManager
 * in mp and read round results from mp.turnSystem and player points through PhotonNetwork. Update
 * runs two timed phases. One is a 30-second wait for the opponent that sends the player back
 * through mp.LeaveAfter. The other is a countdown that ends by calling mp.Init. The end-result
 * methods share _endResultFinished, so that once a verdict is registered through them,
 * UpdateEndResult and WonByLeaver do nothing until ResetGame clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class MultiplayerGUI : MonoBehaviour
{
    public MultiplayerLevelManager mp;
    public GameObject waitPlayerPanel, afterGamePanel, oppTurn, yourTurn, leavePanel;
    public Text status, endResultText, notificationText, winnerText, leaveText, score_opponent, score_local;
    public Text scorep1, scorep2, name_local, name_opponent, localName, oppName, p2Score;
    public Image[] balonesP1, balonesP2, goals_local, goals_opponent, points_local, points_opponent, victoryBands;
    public Sprite[] points_sprite, goals_sprite, emoticons;
    public Button retryButton;
    public Image clickBlock, emoticonP1, emoticonP2;
    public Animator chatP1Animator, chatP2Animator;
    public float emoticonCD;

    /// <summary>
    /// _waiting and _counting choose the Update phase, _endResultFinished blocks a second verdict,
    /// and _emoting tracks whether the local emoticon menu is open.
    /// </summary>
    bool _isMaster, _waiting, _counting, _endResultFinished, _emoting;
    /// <summary>
    /// connectWaitTime is the Time.time when the wait began, totalWaitTime is the countdown's
    /// seconds left, and emoticonSentTime is the Time.time of the last sent emoticon, which the
    /// cooldown measures from.
    /// </summary>
    float connectWaitTime, totalWaitTime, emoticonSentTime;

    private void Start()
    {
        waitPlayerPanel.SetActive(true);
        ShowBalones();
        _isMaster = PhotonNetwork.isMasterClient;
    }

    private void Update()
    {
        // The wait branch is checked first. StartCountDown clears _waiting so the countdown can
        // take over.
        if (_waiting)
        {
            // Times out 30 seconds after WaitForPlayers stamped connectWaitTime. Clearing _waiting
            // right after means the leave coroutine starts only once.
            if (Time.time - connectWaitTime >= 30.0f)
            {
                status.text = "Returning to menu, opponent couldn't connect";
                _waiting = false;
                StartCoroutine(mp.LeaveAfter(1f, true));
            }
        }
        else if (_counting)
        {
            // The countdown text goes to the after-game panel when a rematch is counting down
            // there, and to the status line otherwise.
            if (afterGamePanel.activeInHierarchy)
            {
                endResultText.text = "Game will start in " + Mathf.RoundToInt(totalWaitTime).ToString();
            }
            else
            {
                status.text = "Game will start in " + Mathf.RoundToInt(totalWaitTime).ToString();
            }
            // The text is written before the decrement, so a start value of 3 shows "3" on the
            // first frame. Mathf.RoundToInt then shows 2.4 seconds as "2".
            totalWaitTime -= Time.deltaTime;
            if (totalWaitTime <= 0f)
            {
                _counting = false;
                // When the count reaches zero, the match is started through mp.Init, the
                // after-game panel is closed and the wait panel's animation is played.
                mp.Init();
                status.text = "Begin!";
                afterGamePanel.SetActive(false);
                waitPlayerPanel.GetComponent<Animation>().Play();
            }
        }
    }

    private void HideBalones()
    {
        // The loop runs to balonesP1.Length and uses the same index on the other three arrays, so
        // each of them needs at least that many entries.
        for (int i = 0; i < balonesP1.Length; i++)
        {
            balonesP1[i].gameObject.SetActive(false);
            balonesP2[i].gameObject.SetActive(false);
            goals_local[i].gameObject.SetActive(false);
            goals_opponent[i].gameObject.SetActive(false);
        }
    }

    private void ShowBalones()
    {
        for (int i = 0; i < balonesP1.Length; i++)
        {
            balonesP1[i].gameObject.SetActive(true);
            balonesP2[i].gameObject.SetActive(true);
            goals_local[i].gameObject.SetActive(true);
            goals_opponent[i].gameObject.SetActive(true);
        }
    }

    public void ResetGame()
    {
        // Restores the default notification text and hides its parent. It also clears
        // _endResultFinished so the next match can register a result.
        notificationText.text = "Hurry! Time is running out!";
        notificationText.transform.parent.gameObject.SetActive(false);
        _endResultFinished = false;
        afterGamePanel.SetActive(false);
        status.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 0f);
        waitPlayerPanel.GetComponent<CanvasGroup>().alpha = 1f;
        waitPlayerPanel.SetActive(true);
    }

    internal void ShowWaitForPlayer()
    {
        waitPlayerPanel.GetComponent<CanvasGroup>().alpha = 1f;
    }

    public void UpdateBalones()
    {
        List<int> localPoints, remotePoints;

        // Fills localPoints with the local player's points, which are read by index 0 to 5 below.
        PhotonNetwork.player.GetAllPoints(out localPoints);

        if (PhotonNetwork.otherPlayers.Length > 0)
        {
            score_opponent.text = PhotonNetwork.otherPlayers[0].GetTurnScore(mp.turnSystem.GetCurrentRound()).ToString();
            PhotonNetwork.otherPlayers[0].GetAllPoints(out remotePoints);
        }
        else
        {
            // With no remote player, the opponent score comes from the turn system and every
            // remote slot is filled with point value 4.
            score_opponent.text = mp.turnSystem.currentRoundOppScore.ToString();
            remotePoints = new List<int>{ 4,4,4,4,4,4 };
        }

        for (int i = 0; i < 6; i++)
        {
            // An entry of -1 skips the update and leaves that slot's previous sprite. Any other
            // value is used directly as an index into points_sprite.
            if (localPoints[i] != -1)
            {
                points_local[i].sprite = points_sprite[localPoints[i]];
            }
            if (remotePoints[i] != -1)
            {
                points_opponent[i].sprite = points_sprite[remotePoints[i]];
            }
        }

        for(int i = 0; i < TurnSystem.ROUNDS; i++)
        {
            int local_result = mp.turnSystem.GetLocalRoundResult(i);
            int remote_result = mp.turnSystem.GetOpponentRoundResult(i);

            // Here the round result indexes goals_sprite directly, and a result of 0 is also
            // tinted gray below. ShowEndResult shifts its index by one instead.
            goals_local[i].sprite = goals_sprite[local_result];
            goals_opponent[i].sprite = goals_sprite[remote_result];

            if (local_result == 0)
            {
                goals_local[i].color = Color.gray;
            }
            else
            {
                goals_local[i].color = Color.white;
            }

            if (remote_result == 0)
            {
                goals_opponent[i].color = Color.gray;
            }
            else
            {
                goals_opponent[i].color = Color.white;
            }

            // The balones images copy the goal sprites, so both rows show the same round results.
            balonesP1[i].sprite = goals_local[i].sprite;
            balonesP2[i].sprite = goals_opponent[i].sprite;
        }
    }

    internal void SetPlayerNames(string localPlayerName, string opponentName)
    {
        name_local.text = localPlayerName;
        name_opponent.text = opponentName;

        localName.text = localPlayerName;
        oppName.text = opponentName;
    }

    public void UpdateUI()
    {
        UpdateBalones();
        // The local round score is refreshed only while the after-game panel is hidden.
        if (!afterGamePanel.activeSelf)
        {
            score_local.text = mp.turnSystem.currentRoundLocalScore.ToString();
        }        
        // scorep2 gets the opponent's total score only after the local player has finished and an
        // opponent is still in the room.
        if (mp.IsLocalFinished() && PhotonNetwork.otherPlayers.Length > 0)
        {
            int remote_score = PhotonNetwork.otherPlayers[0].GetScore();
            scorep2.text = remote_score.ToString();
        }
    }

    internal void ConnectedToRandomRoom()
    {
        status.text = "You have connected to a room! Waiting for players";
    }

    /// <summary>
    /// A coroutine, so it has effect only when started with StartCoroutine. It shows "Opponent
    /// found!" for half a second and then clears the status.
    /// </summary>
    internal IEnumerator Connected()
    {
        status.text = "Opponent found! ";
        yield return new WaitForSeconds(0.5f);
        status.text = string.Empty;
    }

    internal void TryConnect()
    {
        status.text = "Trying to connect to the servers...";
    }

    internal void EnteredLobby()
    {
        status.text = "You have connected to the servers, finding a suitable room.";
    }

    internal void CreatingRoom()
    {
        status.text = "No room found. Creating one...";
    }

    internal void ErrorConnecting()
    {
        status.text = "An error has occured, Couldn't reach the servers";
    }

    /// <summary>
    /// Always shows the after-game panel with rounds won. Only when bothFinished is true does it
    /// pick a verdict, register it and enable retry.
    /// </summary>
    internal void ShowEndResult(bool bothFinished)
    {
        oppTurn.SetActive(false);
        yourTurn.SetActive(false);

        afterGamePanel.SetActive(true);

        int localscore = mp.turnSystem.GetLocalRoundsWon();
        int remotescore = mp.turnSystem.GetOpponentRoundsWon();
        scorep1.text = localscore.ToString();
        scorep2.text = remotescore.ToString();

        for (int i = 0; i < TurnSystem.ROUNDS; i++)
        {
            // Each round entry is converted to an int and shifted up by one, so a converted 0
            // selects goals_sprite[1] and a 1 selects goals_sprite[2].
            balonesP1[i].sprite = goals_sprite[Convert.ToInt32(mp.turnSystem.localRounds[i]) + 1];
            goals_local[i].sprite = balonesP1[i].sprite;
            balonesP2[i].sprite = goals_sprite[Convert.ToInt32(mp.turnSystem.opponentRounds[i]) + 1];
            goals_opponent[i].sprite = balonesP2[i].sprite;
        }

        if (bothFinished)
        {
            endResultText.text = string.Empty;
            if (localscore > remotescore)
            {

                winnerText.text = "VICTORY";

                for (int i = 0; i < victoryBands.Length; i++)
                {
                    victoryBands[i].color = Color.cyan;
                }
                // RegisterGame gets 2 for a win, 1 for a tie and 0 for a loss. For example, 3
                // rounds won against 2 registers 2.
                mp.RegisterGame(2);
            }
            else if (localscore == remotescore)
            {
                for (int i = 0; i < victoryBands.Length; i++)
                {
                    victoryBands[i].color = new Color(0.75f, 0.0f, 0.5f);
                }
                winnerText.text = "TIE";
                mp.RegisterGame(1);
            }
            else
            {
                for (int i = 0; i < victoryBands.Length; i++)
                {
                    victoryBands[i].color = Color.red;
                }
                winnerText.text = "DEFEAT";
                mp.RegisterGame(0);
            }
            p2Score.gameObject.SetActive(true);

            // Setting this flag makes later UpdateEndResult and WonByLeaver calls return early, so
            // this match is not registered again through them.
            _endResultFinished = true;
            retryButton.interactable = true;
        }
    }

    internal void OpponentLeftWhileRetry()
    {
        notificationText.transform.parent.gameObject.SetActive(true);
        notificationText.text = "Sorry! Opponent left the game";
        retryButton.interactable = false;
    }

    internal void NotEnoughMoney()
    {
        notificationText.transform.parent.gameObject.SetActive(true);
        notificationText.text = "Sorry! Not enough gold to play!";
        retryButton.interactable = false;
    }

    internal void StartCountDown(float count_down)
    {
        // count_down is in seconds. Update shows and decrements it each frame until it reaches
        // zero or below.
        totalWaitTime = count_down;
        _counting = true;
        _waiting = false;
    }

    public void ShowRetryMessage(bool isLocal)
    {
        // Disabling the clickBlock image stops it from drawing and from catching clicks.
        // UpdateRetryRequest(true) turns it back on.
        clickBlock.enabled = false;
        notificationText.text = "Opponent wants to play again!";
        notificationText.transform.parent.gameObject.SetActive(true);
    }

    internal void UpdateEndResult()
    {
        // Returns early if a verdict was already registered by ShowEndResult, WonByLeaver or an
        // earlier call.
        if (_endResultFinished)
            return;
        int localscore = mp.turnSystem.GetLocalRoundsWon();
        int remotescore = mp.turnSystem.GetOpponentRoundsWon();
        scorep1.text = localscore.ToString();
        scorep2.text = remotescore.ToString();
        p2Score.gameObject.SetActive(true);
        endResultText.text = string.Empty;
        if (localscore > remotescore)
        {
            winnerText.text = "VICTORY";

            for (int i = 0; i < victoryBands.Length; i++)
            {
                victoryBands[i].color = Color.cyan;
            }
            mp.RegisterGame(2);
        }
        else if (localscore == remotescore)
        {
            winnerText.text = "TIE";

            for (int i = 0; i < victoryBands.Length; i++)
            {
                victoryBands[i].color = Color.yellow;
            }

            mp.RegisterGame(1);
        }
        else
        {
            winnerText.text = "DEFEAT";

            for (int i = 0; i < victoryBands.Length; i++)
            {
                victoryBands[i].color = Color.red;
            }
            mp.RegisterGame(0);
        }

        // Retry is offered only if the player can pay the fee again. With 40 coins and a fee of
        // 50, the button stays non-interactable.
        if(MultiplayerParams.Instance.GetCoins() < MultiplayerParams.Instance.coinsFee)
        {
            retryButton.interactable = false;
        }
        else
        {
            retryButton.interactable = true;
        }

        _endResultFinished = true;
    }

    internal void DeactivateRetry()
    {
        retryButton.interactable = false;
    }

    internal void ShowYouHaveLeftMessage()
    {
        retryButton.interactable = false;
        p2Score.gameObject.SetActive(false);
        winnerText.text = string.Empty;
        afterGamePanel.SetActive(true);
        endResultText.text = "YOU HAVE LEFT THE GAME WHILE IN PROGRESS\nLOADING MAIN MENU";
    }

    internal void UpdateRetryRequest(bool accepted)
    {
        if (accepted)
        {
            clickBlock.enabled = true;
        }
        else
        {
            notificationText.text = "Opponent left!";
            notificationText.transform.parent.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Shows and registers a verdict from the current round counts. It neither checks nor sets
    /// _endResultFinished.
    /// </summary>
    internal void ShowEndResultOppLeft()
    {
        afterGamePanel.SetActive(true);
        UpdateBalones();
        int localscore = mp.turnSystem.GetLocalRoundsWon();
        int remotescore = mp.turnSystem.GetOpponentRoundsWon();
        scorep1.text = localscore.ToString();
        scorep2.text = remotescore.ToString();

        endResultText.text = string.Empty;
        if (localscore > remotescore)
        {
            winnerText.text = "VICTORY";

            for (int i = 0; i < victoryBands.Length; i++)
            {
                victoryBands[i].color = Color.cyan;
            }
            mp.RegisterGame(2);
        }
        else if (localscore == remotescore)
        {
            winnerText.text = "TIE";

            for (int i = 0; i < victoryBands.Length; i++)
            {
                victoryBands[i].color = Color.yellow;
            }

            mp.RegisterGame(1);
        }
        else
        {
            winnerText.text = "DEFEAT";

            for (int i = 0; i < victoryBands.Length; i++)
            {
                victoryBands[i].color = Color.red;
            }
            mp.RegisterGame(0);
        }

        // Only when coins are below coinsFee is the retry button component disabled. Otherwise it
        // is left as it was.
        if (MultiplayerParams.Instance.GetCoins() < MultiplayerParams.Instance.coinsFee)
        {
            retryButton.enabled = false;
        }

        p2Score.gameObject.SetActive(true);
    }

    internal void HideRetryPanel()
    {
    }

    internal void RetryPlayerFound()
    {
        if (afterGamePanel.activeInHierarchy)
        {
            notificationText.transform.parent.gameObject.SetActive(true);
            notificationText.text = "Opponent wants to play again!";
        }
    }

    /// <summary>
    /// isGameDone picks the prompt: a plain leave question after the match, or a warning that
    /// leaving mid-match counts as a loss.
    /// </summary>
    internal void Leave(bool isGameDone)
    {
        leavePanel.SetActive(true);
        if (isGameDone)
        {
            leaveText.text = "Do you want to leave online mode?";
        }
        else
        {
            leaveText.text = "If you leave the game while playing, you will lose. Are you sure?";
        }
   }

    internal void LeaveAnswer(bool leave)
    {
        // Answering yes keeps the panel open and only changes its text. Answering no closes it.
        if (leave)
        {
            leaveText.text = "Leaving room...";
        }
        else
        {
            leavePanel.SetActive(false);
        }
    }

    /// <summary>
    /// Registers a win (2) whatever the round counts are, and marks the result finished so no other
    /// verdict follows.
    /// </summary>
    internal void WonByLeaver()
    {
        if (_endResultFinished)
            return;
        UpdateBalones();
        int localscore = mp.turnSystem.GetLocalRoundsWon();
        scorep1.text = localscore.ToString();
        int remotescore = mp.turnSystem.GetOpponentRoundsWon();
        scorep2.text = remotescore.ToString();
        winnerText.text = "OPPONENT LEFT";
        retryButton.enabled = false;
        _endResultFinished = true;
        afterGamePanel.SetActive(true);
        oppTurn.SetActive(false);
        yourTurn.SetActive(false);
        endResultText.text = string.Empty;
        mp.RegisterGame(2);
    }

    internal void WaitForPlayers()
    {
        _waiting = true;
        // Stamps the start of the 30-second wait that Update checks.
        connectWaitTime = Time.time;
        status.text = "Waiting for the other player...";
    }

    internal void LeaveCancelSearch()
    {
        status.text = "Leaving online mode...";
    }
    
    /// <summary>
    /// A coroutine that hides go after the given seconds. It has effect only when started with
    /// StartCoroutine.
    /// </summary>
    IEnumerator DeactivateAfter(float seconds, GameObject go)
    {
        yield return new WaitForSeconds(seconds);
        go.SetActive(false);
    }

    internal void NotificateTurn()
    {
        yourTurn.SetActive(true);
        // Replays the "your turn" animation from the start on each call and hides the opponent
        // banner.
        yourTurn.GetComponent<Animation>().Play();
        oppTurn.SetActive(false);
    }

    internal void NotificateOpponentTurn()
    {
        oppTurn.SetActive(true);
        yourTurn.SetActive(false);
    }

    /// <summary>
    /// Toggles the local emoticon menu. Opening is ignored while fewer than emoticonCD seconds have
    /// passed since the last send. For example, with emoticonCD 5 and a send at 12 seconds, a tap
    /// at 15 does nothing and a tap at 17 opens the menu.
    /// </summary>
    public void ShowEmoticons()
    {
        if (!_emoting)
        {
            if (Time.time - emoticonSentTime >= emoticonCD)
            {
                _emoting = true;
                // The Close trigger is cleared before Open is set, so a Close still pending in the
                // animator does not shut the menu again.
                chatP1Animator.ResetTrigger("Close");
                chatP1Animator.SetTrigger("Open");
            }
        }
        else
        {
            _emoting = false;
            chatP1Animator.SetBool("Emoticon", false);
            chatP1Animator.SetTrigger("Close");
        }
    }

    public void CloseEmoticons()
    {
        // Does nothing if the menu is already closed, so it can be called at any time.
        if (_emoting)
        {    
            _emoting = false;
            chatP1Animator.SetTrigger("Close");
            chatP1Animator.SetBool("Emoticon", false);
        }
    }

    /// <summary>
    /// index must be valid for emoticons. isMine picks the local bubble, which also sets the
    /// Emoticon bool, or the opponent's bubble.
    /// </summary>
    public void RenderEmoticon(int index, bool isMine = true)
    {
        if (isMine)
        {
            chatP1Animator.SetBool("Emoticon", true);
            emoticonP1.sprite = emoticons[index];
            chatP1Animator.SetTrigger("Show");
        }
        else
        {
            emoticonP2.sprite = emoticons[index];
            chatP2Animator.SetTrigger("Show");
        }
    }

    public void SendEmoticonToOpponent(int index)
    {
        _emoting = false;
        // Stamps the send time that ShowEmoticons' cooldown measures from. The emoticon is then
        // shown locally before mp forwards its index to the opponent.
        emoticonSentTime = Time.time;
        chatP1Animator.SetTrigger("Close");
        RenderEmoticon(index);
        mp.SendEmoticonToOpponent(index);
    }
}
