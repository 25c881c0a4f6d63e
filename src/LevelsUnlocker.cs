using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class LevelsUnlocker : MonoBehaviour
{
	public Sprite DownPartLockedClean;
	public Sprite DownPartNormal;
	public Sprite StarGold;

	bool DidStarsAnim;

	private void Awake()
	{
		if (LevelScriptMenu.LastLevelPassed == 0)
		{
			LevelScriptMenu.LastLevelPassed = -5;
		}
	}

	private void Start()
	{
		base.StartCoroutine(this.UpdateLevels());
	}

	public IEnumerator UpdateLevels()
	{
		bool justGot3Stars = false;
		DataSaveManager.totalStars = 0;
		DataSaveManager.completedlevels = 0;
		DataSaveManager.activecheckpoints = 0;
		for (int i = 0; i < base.transform.childCount; i++)
		{
			LevelScriptMenu component = base.transform.GetChild(base.transform.childCount - 1 - i).GetComponent<LevelScriptMenu>();
			component.LevelInt = i + 1;
			if (component.SelectedGameMode != 6)
			{
				if (component.LevelInt >= DataSaveManager.BestPerLevel.Count)
				{
					component.Best = 0;
				}
				else
				{
					component.Best = DataSaveManager.BestPerLevel[component.LevelInt];
				}
				if (component.Best >= component.BronzeReq)
				{
					DataSaveManager.completedlevels++;
				}
				if (DataSaveManager.completedlevels < component.LevelInt - 1)
				{
					component.locked = true;
				}
				if (!component.locked)
				{
					if (component.LevelInt == LevelScriptMenu.LastLevelPassed + 1 && component.LevelInt == DataSaveManager.completedlevels + 1)
					{
						component.LevelItems.DownPart.sprite = this.DownPartLockedClean;
						component.LevelItems.Lock.gameObject.SetActive(true);
					}
					else
					{
						component.LevelItems.DownPart.sprite = this.DownPartNormal;
					}
					if (component.Best >= component.BronzeReq && component.Best < component.SilverReq)
					{
						if (LevelScriptMenu.LastLevelPassed < 0)
						{
							component.LevelItems.StarsParent.SetActive(true);
							component.LevelItems.LevelText.gameObject.SetActive(true);
							component.LevelItems.LevelText.text = string.Empty + component.LevelInt;
						}
						if (component.LevelInt != LevelScriptMenu.LastLevelPassed && component)
						{
							component.LevelItems.StarsParent.SetActive(true);
							if (component.LevelInt != LevelScriptMenu.LastLevelPassed + 1)
							{
								component.LevelItems.DownPart.sprite = this.DownPartNormal;
								component.LevelItems.LevelText.gameObject.SetActive(true);
							}
							component.LevelItems.LevelText.text = string.Empty + component.LevelInt;
						}
						component.Grade = 1;
						component.LevelItems.Stars[0].sprite = this.StarGold;
					}
					else if (component.Best >= component.SilverReq && component.Best < component.GoldReq)
					{
						if (LevelScriptMenu.LastLevelPassed < 0)
						{
							component.LevelItems.StarsParent.SetActive(true);
							component.LevelItems.LevelText.gameObject.SetActive(true);
							component.LevelItems.LevelText.text = string.Empty + component.LevelInt;
						}
						if (component.LevelInt != LevelScriptMenu.LastLevelPassed)
						{
							component.LevelItems.StarsParent.SetActive(true);
							if (component.LevelInt != LevelScriptMenu.LastLevelPassed + 1)
							{
								component.LevelItems.DownPart.sprite = this.DownPartNormal;
							}
							component.LevelItems.LevelText.gameObject.SetActive(true);
							component.LevelItems.LevelText.text = string.Empty + component.LevelInt;
						}
						component.Grade = 2;
						component.LevelItems.Stars[0].sprite = this.StarGold;
						component.LevelItems.Stars[1].sprite = this.StarGold;
					}
					else if (component.Best >= component.GoldReq)
					{
						if (LevelScriptMenu.LastLevelPassed < 0)
						{
							component.LevelItems.StarsParent.SetActive(true);
							component.LevelItems.LevelText.gameObject.SetActive(true);
							component.LevelItems.LevelText.text = string.Empty + component.LevelInt;
						}
						if (component.LevelInt != LevelScriptMenu.LastLevelPassed)
						{
							component.LevelItems.StarsParent.SetActive(true);
							if (component.LevelInt != LevelScriptMenu.LastLevelPassed + 1)
							{
								component.LevelItems.DownPart.sprite = this.DownPartNormal;
							}
							component.LevelItems.LevelText.gameObject.SetActive(true);
							component.LevelItems.LevelText.text = string.Empty + component.LevelInt;
						}
						component.Grade = 3;
						component.LevelItems.Stars[0].sprite = this.StarGold;
						component.LevelItems.Stars[1].sprite = this.StarGold;
						component.LevelItems.Stars[2].sprite = this.StarGold;
					}
					DataSaveManager.totalStars += component.Grade;
					if (LevelScriptMenu.LastLevelPassed == component.LevelInt)
					{
						base.StartCoroutine(this.PlayStarsAnim(component));
						justGot3Stars = (component.Grade == 3);
					}
					if (component.Best < component.BronzeReq)
					{
						base.StartCoroutine(this.PlayCurrLevelAnim(component));
					}
				}
			}
		}
		yield return new WaitForEndOfFrame();
		if (justGot3Stars)
		{
			((AnimatorControler)UnityEngine.Object.FindObjectOfType(typeof(AnimatorControler))).CheckShowRate();
		}
		yield break;
	}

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
		if (!LevelScriptMenu.Called || LevelInfo.LevelInt == 1)
		{
			LevelInfo.SendData();
		}
		yield break;
	}
}
