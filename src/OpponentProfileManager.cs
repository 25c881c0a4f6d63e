/*
 * Fills and toggles a panel with the opponent's stats taken from
 * MultiplayerParams.Instance.opponent. Start hides the panel. LoadProfile writes the level, goal
 * and game counts, win ratio, name and level-progress fill, and ShowPanel and HidePanel only
 * switch the panel when its state differs.
 */
using UnityEngine;

public partial class OpponentProfileManager : MonoBehaviour
{
    public GameObject opponentProfile;
    public UnityEngine.UI.Text oppLevel, goals, totalgames, gameswon, winRatio, oppName;
    public UnityEngine.UI.Image levelProgress;

    void Start()
    {
        opponentProfile.SetActive(false);
    }

    public void LoadProfile()
    {
        oppLevel.text = MultiplayerParams.Instance.opponent.GetLevel().ToString();
        goals.text = "GOALS: " + MultiplayerParams.Instance.opponent.goals.ToString();
        totalgames.text = "GAMES: " + MultiplayerParams.Instance.opponent.GetTotalGames().ToString();
        gameswon.text = "WON GAMES: " + MultiplayerParams.Instance.opponent.GetWonGames();
        int totalGames = MultiplayerParams.Instance.opponent.GetTotalGames();
        // Guards against zero games played. Otherwise the ratio is shown as a percentage with one
        // decimal, so 3 wins out of 8 games gives 37.5 percent.
        float ratio = totalGames > 0 ? (float)MultiplayerParams.Instance.opponent.GetWonGames() / totalGames : 0f;
        winRatio.text = ratio.ToString("P1");
        oppName.text = MultiplayerParams.Instance.opponent.GetName();
        levelProgress.fillAmount = MultiplayerParams.Instance.opponent.GetLevelProgress();
    }

    public void ShowPanel()
    {
        if (!opponentProfile.activeInHierarchy)
        {
            opponentProfile.SetActive(true);
        }
    }

    public void HidePanel()
    {
        if (opponentProfile.activeInHierarchy)
        {
            opponentProfile.SetActive(false);
        }
    }
}
