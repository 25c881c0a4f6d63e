/*
 * Shows the local player's profile from MultiplayerParams' local user. Start fills in the name,
 * level and experience progress. ShowProfile opens the panel and copies the top panel's picture.
 * On its first call it shows a loading indicator while FillProfile writes the statistics over
 * several frames, then swaps to the stats view. _hasLoaded stops later calls from filling the
 * panel again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class PlayerPanel : MonoBehaviour
{
    public Text playerName, playerLevel, expPercent;
    public Image levelProgress;
    public Image profilePic, topPanelPic, flag, topPanelFlag;
    public GameObject loading, stats;
    public Text totalShots, totalGoals, totalGoalsPercent, score25, score50, score100, bestGoalStr;
    public Text totalGames, victories, victoryPercent, lose, losePercent, tie, tiePercent;
    public Text cup0, cup1, cup2, bestWinStr;

    private bool _hasLoaded;

    // Start is called before the first frame update
    void Start()
    {
        _hasLoaded = false;
        UserData user = MultiplayerParams.Instance.localUser;
        playerName.text = user.GetName();
        playerLevel.text = user.GetLevel().ToString();
        expPercent.fontSize = 20;
        // Level progress is treated as a 0–1 fraction: 0.4567 shows as "45.67%" and is also used
        // as the bar's fill amount.
        expPercent.text = (user.GetLevelProgress() * 100).ToString("0.00") + "%";
        levelProgress.fillAmount = user.GetLevelProgress();
    }

    internal void ShowProfile()
    {
        gameObject.SetActive(true);
        profilePic.sprite = topPanelPic.sprite;

        // Once loaded, the statistics are not refreshed when the panel is reopened.
        if (!_hasLoaded)
        {
            loading.SetActive(true);
            stats.SetActive(false);
            StartCoroutine(FillProfile());
        }
    }

    public void TryToConnect()
    {
    }

    IEnumerator FillProfile()
    {
        flag.sprite = topPanelFlag.sprite;
        // Each end-of-frame wait splits the text updates into batches so the loading indicator can
        // draw between them.
        yield return new WaitForEndOfFrame();

        UserData user = MultiplayerParams.Instance.localUser;
        playerName.text = user.GetName();
        playerLevel.text = user.GetLevel().ToString();
        // This uses the format "00.0", unlike Start, so a progress of 0.05 shows as "05.0%".
        expPercent.text = (user.GetLevelProgress() * 100).ToString("00.0") + "%";

        totalShots.text = user.totalshots.ToString();
        totalGoals.text = user.goals.ToString();
        // Percentages are rounded to whole numbers, so 66.6 shows as "67%".
        totalGoalsPercent.text = Mathf.RoundToInt(user.GetGoalsPercent()).ToString() + "%";
        
        yield return new WaitForEndOfFrame();

        score25.text = user.GetNormalGoals().ToString();
        score50.text = user.sidegoals.ToString();
        score100.text = user.cornergoals.ToString();

        bestGoalStr.text = user.goalstreak.ToString();

        yield return new WaitForEndOfFrame();

        totalGames.text = user.totalgames.ToString();
        victories.text = user.wongames.ToString();
        victoryPercent.text = Mathf.RoundToInt(user.GetWinPercentage()).ToString() + "%";
        lose.text = user.losegames.ToString();
        losePercent.text = Mathf.RoundToInt(user.GetLosePercentage()).ToString() + "%";
        tie.text = user.GetTiedGames().ToString();
        tiePercent.text = Mathf.RoundToInt(user.GetTiedPercentage()).ToString() + "%";

        cup0.text = user.GetWinsCup(0).ToString();
        cup1.text = user.GetWinsCup(1).ToString();
        cup2.text = user.GetWinsCup(2).ToString();

        yield return new WaitForEndOfFrame();

        bestWinStr.text = user.winstreak.ToString();

        _hasLoaded = true;
        loading.SetActive(false);
        stats.SetActive(true);
    }

    /// <summary>
    /// Changes only the label; Start and FillProfile write the name from the user data again.
    /// </summary>
    internal void UpdateName(string text)
    {
        playerName.text = text;
    }
}
