/*
 * Builds the level map by numbering child level entries, locking or unlocking each one and showing
 * its earned stars from stored best scores. It also recomputes the star, completed-level and
 * checkpoint totals kept in DataSaveManager. The level given by LastLevelPassed gets a delayed
 * star reveal, and unlocked levels below the bronze mark get the current-level animation. A shared
 * flag makes that animation wait for the star reveal to finish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class LevelsUnlocker : MonoBehaviour
{
	public Sprite DownPartLockedClean;
	public Sprite DownPartNormal;
	public Sprite StarGold;

	/// <summary>
	/// Set by PlayStarsAnim so that PlayCurrLevelAnim waits 2 seconds before starting.
	/// </summary>
	bool DidStarsAnim;

	private void Awake()
	{
		// A value of 0 is turned into -5, which matches no level number (levels start at 1), so
		// the "< 0" branches below show every earned star right away.
		if (LevelScriptMenu.LastLevelPassed == 0)
		{
			LevelScriptMenu.LastLevelPassed = -5;
		}
	}

	private void Start()
	{
		base.StartCoroutine(this.UpdateLevels());
	}

	/// <summary>
	/// The totals are zeroed first because they are rebuilt from scratch on each pass.
	/// </summary>
	public IEnumerator UpdateLevels()
	{
		bool justGot3Stars = false;
		DataSaveManager.totalStars = 0;
		DataSaveManager.completedlevels = 0;
		DataSaveManager.activecheckpoints = 0;
		for (int i = 0; i < base.transform.childCount; i++)
		{
			// Children are read last to first, so the last child becomes level 1; with 3 children,
			// child 2 is level 1 and child 0 is level 3.
			LevelScriptMenu levelInfo = base.transform.GetChild(base.transform.childCount - 1 - i).GetComponent<LevelScriptMenu>();
			levelInfo.LevelInt = i + 1;
			// Levels in game mode 6 are numbered but not scored, locked or counted.
			if (levelInfo.SelectedGameMode != 6)
			{
				// BestPerLevel is indexed by level number, and a level with no stored entry counts
				// as a best of 0.
				if (levelInfo.LevelInt >= DataSaveManager.BestPerLevel.Count)
				{
					levelInfo.Best = 0;
				}
				else
				{
					levelInfo.Best = DataSaveManager.BestPerLevel[levelInfo.LevelInt];
				}
				if (levelInfo.Best >= levelInfo.BronzeReq)
				{
					DataSaveManager.completedlevels++;
				}
				// The count includes the current level if it was just counted, so level 3 stays
				// unlocked only when at least 2 levels up to and including it have reached bronze.
				if (DataSaveManager.completedlevels < levelInfo.LevelInt - 1)
				{
					levelInfo.locked = true;
				}
				if (!levelInfo.locked)
				{
					// The level right after the one just passed, when it is also the next to
					// complete, starts with a lock overlay that PlayCurrLevelAnim animates away.
					if (levelInfo.LevelInt == LevelScriptMenu.LastLevelPassed + 1 && levelInfo.LevelInt == DataSaveManager.completedlevels + 1)
					{
						levelInfo.LevelItems.DownPart.sprite = this.DownPartLockedClean;
						levelInfo.LevelItems.Lock.gameObject.SetActive(true);
					}
					else
					{
						levelInfo.LevelItems.DownPart.sprite = this.DownPartNormal;
					}
					if (levelInfo.Best >= levelInfo.BronzeReq && levelInfo.Best < levelInfo.SilverReq)
					{
						if (LevelScriptMenu.LastLevelPassed < 0)
						{
							levelInfo.LevelItems.StarsParent.SetActive(true);
							levelInfo.LevelItems.LevelText.gameObject.SetActive(true);
							levelInfo.LevelItems.LevelText.text = string.Empty + levelInfo.LevelInt;
						}
						// The level just passed keeps its stars hidden here and reveals them later
						// in PlayStarsAnim.
						if (levelInfo.LevelInt != LevelScriptMenu.LastLevelPassed && levelInfo)
						{
							levelInfo.LevelItems.StarsParent.SetActive(true);
							if (levelInfo.LevelInt != LevelScriptMenu.LastLevelPassed + 1)
							{
								levelInfo.LevelItems.DownPart.sprite = this.DownPartNormal;
								levelInfo.LevelItems.LevelText.gameObject.SetActive(true);
							}
							levelInfo.LevelItems.LevelText.text = string.Empty + levelInfo.LevelInt;
						}
						levelInfo.Grade = 1;
						levelInfo.LevelItems.Stars[0].sprite = this.StarGold;
					}
					else if (levelInfo.Best >= levelInfo.SilverReq && levelInfo.Best < levelInfo.GoldReq)
					{
						if (LevelScriptMenu.LastLevelPassed < 0)
						{
							levelInfo.LevelItems.StarsParent.SetActive(true);
							levelInfo.LevelItems.LevelText.gameObject.SetActive(true);
							levelInfo.LevelItems.LevelText.text = string.Empty + levelInfo.LevelInt;
						}
						if (levelInfo.LevelInt != LevelScriptMenu.LastLevelPassed)
						{
							levelInfo.LevelItems.StarsParent.SetActive(true);
							if (levelInfo.LevelInt != LevelScriptMenu.LastLevelPassed + 1)
							{
								levelInfo.LevelItems.DownPart.sprite = this.DownPartNormal;
							}
							levelInfo.LevelItems.LevelText.gameObject.SetActive(true);
							levelInfo.LevelItems.LevelText.text = string.Empty + levelInfo.LevelInt;
						}
						levelInfo.Grade = 2;
						levelInfo.LevelItems.Stars[0].sprite = this.StarGold;
						levelInfo.LevelItems.Stars[1].sprite = this.StarGold;
					}
					else if (levelInfo.Best >= levelInfo.GoldReq)
					{
						if (LevelScriptMenu.LastLevelPassed < 0)
						{
							levelInfo.LevelItems.StarsParent.SetActive(true);
							levelInfo.LevelItems.LevelText.gameObject.SetActive(true);
							levelInfo.LevelItems.LevelText.text = string.Empty + levelInfo.LevelInt;
						}
						if (levelInfo.LevelInt != LevelScriptMenu.LastLevelPassed)
						{
							levelInfo.LevelItems.StarsParent.SetActive(true);
							if (levelInfo.LevelInt != LevelScriptMenu.LastLevelPassed + 1)
							{
								levelInfo.LevelItems.DownPart.sprite = this.DownPartNormal;
							}
							levelInfo.LevelItems.LevelText.gameObject.SetActive(true);
							levelInfo.LevelItems.LevelText.text = string.Empty + levelInfo.LevelInt;
						}
						levelInfo.Grade = 3;
						levelInfo.LevelItems.Stars[0].sprite = this.StarGold;
						levelInfo.LevelItems.Stars[1].sprite = this.StarGold;
						levelInfo.LevelItems.Stars[2].sprite = this.StarGold;
					}
					// The grade sets how many of the first stars turn gold: bronze 1, silver 2,
					// gold 3.
					DataSaveManager.totalStars += levelInfo.Grade;
					if (LevelScriptMenu.LastLevelPassed == levelInfo.LevelInt)
					{
						// Code before the coroutine's first yield runs at once, so DidStarsAnim is
						// already set when a higher-numbered level later in this loop starts
						// PlayCurrLevelAnim.
						base.StartCoroutine(this.PlayStarsAnim(levelInfo));
						justGot3Stars = (levelInfo.Grade == 3);
					}
					if (levelInfo.Best < levelInfo.BronzeReq)
					{
						base.StartCoroutine(this.PlayCurrLevelAnim(levelInfo));
					}
				}
			}
		}
		// The rate check runs a frame later, and only when the level just passed reached gold.
		yield return new WaitForEndOfFrame();
		if (justGot3Stars)
		{
			((AnimatorControler)UnityEngine.Object.FindObjectOfType(typeof(AnimatorControler))).CheckShowRate();
		}
		yield break;
	}

	/// <summary>
	/// Scrolls the map to the level if it is above level 5, then after 0.5 seconds shows its number
	/// and stars and plays its Animation.
	/// </summary>
	private IEnumerator PlayStarsAnim(LevelScriptMenu LevelInfo)
	{
		LevelScriptMenu.animating = true;
		this.DidStarsAnim = true;
		if (LevelInfo.LevelInt > 5)
		{
			base.GetComponentInParent<ScrollMapPosition>().SetDataa(LevelInfo.transform.position.y);
		}
		LevelInfo.LevelItems.DownPart.sprite = this.DownPartNormal;
		yield return new WaitForSeconds(0.5f);
		LevelInfo.LevelItems.LevelText.text = string.Empty + LevelInfo.LevelInt;
		LevelInfo.LevelItems.LevelText.gameObject.SetActive(true);
		LevelInfo.LevelItems.StarsParent.SetActive(true);
		LevelInfo.GetComponent<Animation>().Play();
		yield break;
	}

	/// <summary>
	/// Starts 2 seconds later when a star reveal ran. It then plays the lock, number and
	/// current-level marker animations over about 1.3 seconds before clearing the shared animating
	/// flag.
	/// </summary>
	private IEnumerator PlayCurrLevelAnim(LevelScriptMenu LevelInfo)
	{
		if (this.DidStarsAnim)
		{
			yield return new WaitForSeconds(2f);
		}
		LevelInfo.Grade = 0;
		LevelInfo.LevelItems.Lock.GetComponent<Animation>().Play();
		yield return new WaitForSeconds(0.3f);
		LevelInfo.LevelItems.LevelText.gameObject.SetActive(true);
		LevelInfo.LevelItems.LevelText.text = string.Empty + LevelInfo.LevelInt;
		if (LevelInfo.LevelInt > 5)
		{
			base.GetComponentInParent<ScrollMapPosition>().SetDataa(LevelInfo.transform.position.y);
		}
		LevelInfo.LevelItems.CurrentLevel.SetActive(true);
		LevelInfo.LevelItems.DownPart.sprite = this.DownPartNormal;
		LevelInfo.LevelItems.CurrentLevel.GetComponent<Animation>().Play();
		yield return new WaitForSeconds(0.5f);
		LevelInfo.LevelItems.CurrentLevel.transform.GetChild(0).GetComponent<Animation>().Play();
		LevelInfo.LevelItems.LevelText.gameObject.SetActive(true);
		yield return new WaitForSeconds(0.5f);
		LevelScriptMenu.animating = false;
		// The level's data is sent only when Called is false, or always for level 1.
		if (!LevelScriptMenu.Called || LevelInfo.LevelInt == 1)
		{
			LevelInfo.SendData();
		}
		yield break;
	}
}
