/*
 * Keeps a single persistent component that reports achievements through Unity's Social API. Awake
 * keeps the first instance across scene loads and destroys later copies, and Start calls
 * GPGSLogIn. UnlockProfileAchievements reads a user's coins, win streak, goals and level and
 * triggers every tier whose threshold is reached. One-shot tiers go through UnlockAchievement, and
 * goal and level tiers go through ReportIncrementalAchievement.
 */
using UnityEngine;


public partial class GPGSManager : MonoBehaviour
{
    static GPGSManager instance;

    public static GPGSManager Instance
    {
        get
        {
            return instance;
        }
    }

    public enum AchievementsName
    {
        WINSTREAK1,
        WINSTREAK2,
        WINSTREAK3,
        GOLD1,
        GOLD2,
        GOLD3,
        PERFECT_SCORE,
        REVENGE,
        FAIL_EVERYTHING,
        GOAL1,
        GOAL2,
        GOAL3,
        LEVEL1,
        LEVEL2,
        LEVEL3
    }

    private void Awake()
    {
        // Instance reads the static field, so the first GPGSManager to wake becomes the instance,
        // and any later copy is destroyed and returns.
        if (Instance == null)
        {
            DontDestroyOnLoad(gameObject);
            instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
            return;
        }
    }

    // Use this for initialization
    void Start()
    {
        GPGSLogIn();
    }

    public void GPGSLogIn()
    {
    }

    private void LoadAchievements()
    {
    }

    public void ShowAchievements()
    {
    }

    /// <summary>
    /// Reports 100 percent progress, which the Social API treats as unlocked, and ignores the
    /// result. Only nine of the fifteen names have a case; the GOAL and LEVEL names reach default
    /// and send nothing here.
    /// </summary>
    public void UnlockAchievement(AchievementsName name)
    {
        switch (name)
        {
            case AchievementsName.WINSTREAK1:
                Social.ReportProgress("ACHIEVEMENT_ID_WINSTREAK_1", 100.0d, (bool success) => { });
                break;
            case AchievementsName.WINSTREAK2:
                Social.ReportProgress("ACHIEVEMENT_ID_WINSTREAK_2", 100.0d, (bool success) => { });
                break;
            case AchievementsName.WINSTREAK3:
                // The integer 100 widens to the same double value as 100.0d.
                Social.ReportProgress("ACHIEVEMENT_ID_WINSTREAK_3", 100, (bool success) => { });
                break;
            case AchievementsName.GOLD1:
                Social.ReportProgress("ACHIEVEMENT_ID_GOLD_1", 100.0d, (bool success) => { });
                break;
            case AchievementsName.GOLD2:
                Social.ReportProgress("ACHIEVEMENT_ID_GOLD_2", 100.0d, (bool success) => { });
                break;
            case AchievementsName.GOLD3:
                Social.ReportProgress("ACHIEVEMENT_ID_GOLD_3", 100, (bool success) => { });
                break;
            case AchievementsName.PERFECT_SCORE:
                Social.ReportProgress("ACHIEVEMENT_ID_PERFECT_SCORE", 100.0, (bool success) => { });
                break;
            case AchievementsName.REVENGE:
                Social.ReportProgress("ACHIEVEMENT_ID_REVENGER", 100.0, (bool success) => { });
                break;
            case AchievementsName.FAIL_EVERYTHING:
                Social.ReportProgress("ACHIEVEMENT_ID_FAIL_EVERYTHING", 100, (bool success) => { });
                break;
            default:
                break;
        }
    }

    public void ReportIncrementalAchievement(AchievementsName name, int steps = 0)
    {
    }

    /// <summary>
    /// Each threshold is checked on its own, so lower tiers are reported again along with higher
    /// ones: 6000 coins triggers GOLD1 and GOLD2, and a win streak of 5 triggers WINSTREAK1 and
    /// WINSTREAK2.
    /// </summary>
    public void UnlockProfileAchievements(UserData user)
    {
        CheckLevelAchievements(user.level);
        // The full goal count is sent as steps to all three goal tiers.
        if (user.goals > 0)
        {
            ReportIncrementalAchievement(AchievementsName.GOAL1, user.goals);
            ReportIncrementalAchievement(AchievementsName.GOAL2, user.goals);
            ReportIncrementalAchievement(AchievementsName.GOAL3, user.goals);
        }
        if (user.coin >= 2000)
        {
            UnlockAchievement(AchievementsName.GOLD1);
        }

        if (user.coin >= 5000)
        {
            UnlockAchievement(AchievementsName.GOLD2);
        }
        if (user.coin >= 10000)
        {
            UnlockAchievement(AchievementsName.GOLD3);
        }
        if (user.winstreak >= 2)
        {
            UnlockAchievement(AchievementsName.WINSTREAK1);
        }
        if (user.winstreak >= 5)
        {
            UnlockAchievement(AchievementsName.WINSTREAK2);
        }
        if (user.winstreak >= 10)
        {
            UnlockAchievement(AchievementsName.WINSTREAK3);
        }
    }

    /// <summary>
    /// Each reached tier gets its threshold as steps, not the actual level: level 7 sends LEVEL1
    /// with 2 and LEVEL2 with 5.
    /// </summary>
    internal void CheckLevelAchievements(int level)
    {
        if (level >= 2)
        {
            ReportIncrementalAchievement(AchievementsName.LEVEL1, 2);
        }
        if (level >= 5)
        {
            ReportIncrementalAchievement(AchievementsName.LEVEL2, 5);
        }
        if (level >= 10)
        {
            ReportIncrementalAchievement(AchievementsName.LEVEL3, 10);
        }
    }
}
