/*
 * Links a menu checkpoint marker to the levels after it and shows whether it has been reached.
 * Start waits a frame, reads the checkpoint index from the object's name, waits a second, then
 * collects the following level entries, stamps them with CheckPointNumber and tracks their lowest
 * grade. Reaching the checkpoint animates its flag and can grant a one-time life.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public partial class CheckPointScript : MonoBehaviour
{
	public int FollowingLevels;
	public Transform LevelsParent;
	public int CheckPointNumber;
	public GameObject UpPart;
	public Image DownPart;
	public Sprite CompletedDownSprite;

	int biggestGrade;
	int CheckPointInt;
	bool locked;

	LevelScriptMenu[] nextObjects;
	LevelScriptMenu[] NextObjects {
		// Allocated on first use with FollowingLevels slots, and entries stay null until Start
		// fills them.
		get { return nextObjects ?? (nextObjects = new LevelScriptMenu[FollowingLevels]); }
	}

	IEnumerator Start ()
	{
			yield return new WaitForEndOfFrame();

			biggestGrade = 5;

			// Digits start at character 12, and their count depends on the name's length: 14 gives
			// one digit, 15 two and 16 three.
			if (gameObject.name.Length == 14)
			CheckPointInt = int.Parse(gameObject.name.Substring(12, 1));
			if (gameObject.name.Length == 15)
			CheckPointInt = int.Parse(gameObject.name.Substring(12, 2));
			if (gameObject.name.Length == 16)
			CheckPointInt = int.Parse(gameObject.name.Substring(12, 3));

			yield return new WaitForSeconds(1);

			// With CheckPointInt 12 and FollowingLevels 3, i runs from 11 to 13 and stores "Level
			// (12)" to "Level (14)" in slots 0 to 2.
			for (int i = CheckPointInt - 1; i < (FollowingLevels + CheckPointInt - 1); i++)
			{
				if (i - CheckPointInt + 1 >= 0)
				{
					NextObjects[i - CheckPointInt + 1] = LevelsParent.Find("Level (" + (i + 1).ToString() + ")").GetComponent<LevelScriptMenu>();

					// Holds the lowest grade among these levels, never above the starting 5.
					if (NextObjects[i - CheckPointInt + 1].Grade < biggestGrade)
						biggestGrade = NextObjects[i - CheckPointInt + 1].Grade;						

					NextObjects[i - CheckPointInt + 1].CheckPointNumber = CheckPointNumber;
				}
			}

			// Unlocked once at least CheckPointInt - 1 levels are completed.
			if (DataSaveManager.completedlevels >= ( CheckPointInt -1 )) 
			{
				locked = false;
			} else
				locked = true;


			// The life for reaching a checkpoint is given once: the highest checkpoint that gave one is kept.
			if (DataSaveManager.completedlevels == ( CheckPointInt -1 ) && DataSaveManager.completedlevels != 0 && CheckPointInt != 0
				&& PlayerPrefs.GetInt("CheckPointLife", 0) < CheckPointInt)
			{
				PlayerPrefs.SetInt("CheckPointLife", CheckPointInt);
				DataSaveManager.lives += 1;
				DataSaveManager.energy.UpdateEnergyFromManager();
				DataSaveManager.SaveData();
			}

			if (locked == false) 
			{
				//Checkpoint is activated
				DataSaveManager.activecheckpoints += 1;
				UpPart.GetComponent<FlagAnim> ().enabled = true;
				DownPart.sprite = CompletedDownSprite;
			}
	}
	
	public void SendReseetData()
	{
		FindObjectOfType<LivesReset> ().ResetLives (new System.Collections.Generic.List<LevelScriptMenu> (NextObjects), CheckPointInt);
	}

}
