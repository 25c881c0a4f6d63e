/*
 * Shows the lives count in two labels, then reverts progress once the player confirms. ResetLives
 * must be called first to store the level list and checkpoint that Confirmed later uses, then
 * Confirmed writes to the shared save data and reloads the scene.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class LivesReset : MonoBehaviour
{
    public UnityEngine.UI.Text CurrentLives;
    public UnityEngine.UI.Text CurrentLives2;

    List<LevelScriptMenu> LevelsToReset;
    int checkPointint;

    void Start()
    {
        CurrentLives.text =""+DataSaveManager.lives +"/"+ DataSaveManager.maxLives;
        if (DataSaveManager.lives<DataSaveManager.maxLives)
        {
            CurrentLives2.text = DataSaveManager.maxLives.ToString() + "/" + DataSaveManager.maxLives.ToString();
		}
		else
		{
            CurrentLives2.text = DataSaveManager.maxLives.ToString() + "/" + DataSaveManager.maxLives.ToString();
		}
    }

    public void ResetLives(List<LevelScriptMenu> LevelsToResetReciver, int checkpointInt)
	{
        LevelsToReset = LevelsToResetReciver;
        checkPointint = checkpointInt;
	}

    public void Confirmed()
	{
        for (int i = 0; i < LevelsToReset.Count; i++)
		{
            // Completed levels drop to one below the checkpoint, so a checkpoint of 5 leaves 4.
            DataSaveManager.completedlevels = checkPointint-1;
            // Level numbers outside the stored best-score list are skipped, not indexed.
            if (LevelsToReset[i].LevelInt < DataSaveManager.BestPerLevel.Count)
            DataSaveManager.BestPerLevel[LevelsToReset[i].LevelInt] = 0;
            // Lives are refilled only on the first pass, since afterwards they equal the maximum.
            if (DataSaveManager.lives < DataSaveManager.maxLives)
            {
                DataSaveManager.lives = DataSaveManager.maxLives;
                DataSaveManager.energy.UpdateEnergyFromManager();
            }
            DataSaveManager.SaveData();
		}
        // With an empty list, only this reset, the save and the reload happen.
        LevelScriptMenu.LastLevelPassed = -1;
        DataSaveManager.SaveData();
		Application.LoadLevel(Application.loadedLevel);
	}
}
