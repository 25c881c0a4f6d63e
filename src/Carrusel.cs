/*
 * Panel that opens on its first child page and can play a rewarded ad that grants one life. A flag
 * blocks overlapping ad requests until the ads manager calls back with completion or failure. The
 * feedback object stays visible during that wait.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public partial class Carrusel : MonoBehaviour
{
	public Text precioOferta;
	public GameObject _adFeedback;

	bool _adShowing;

	private void Awake()
	{
		this._adShowing = false;
		this.precioOferta.text = ShopScript.GetPrecioOferta();
	}

	public void Show()
	{
		// Hiding every child first leaves only child 0 active, whichever page was open before.
		for (int i = 0; i < base.transform.childCount; i++)
		{
			base.transform.GetChild(i).gameObject.SetActive(false);
		}
		base.gameObject.SetActive(true);
		base.transform.GetChild(0).gameObject.SetActive(true);
	}

	public void Hide()
	{
		base.gameObject.SetActive(false);
	}

	public void ShowInterstitial()
	{
		this.Hide();
	}

	public void RewardedVideo()
	{
		if (this._adShowing)
		{
			return;
		}
		this._adShowing = true;
		this._adFeedback.SetActive(true);
		MacroAdsManager.Instance.ShowRewarded(new Action(this.OnAdComplete), new Action(this.OnAdIncomplete));
	}

	private void OnAdComplete()
	{
		// The extra life is saved before the energy and top-panel displays refresh, so they read
		// the new count.
		DataSaveManager.lives += 1;
		DataSaveManager.energy.UpdateEnergyFromManager();
		DataSaveManager.SaveData();
		TopPannelInfo.UpdateLife();
		PlayerDataUpdater.UpdateUserEnergy();
		this._adShowing = false;
		this._adFeedback.SetActive(false);
		this.Hide();
	}

	private void OnAdIncomplete()
	{
		Debug.Log("Heyzap Incomplete");
		this._adFeedback.SetActive(false);
		this._adShowing = false;
	}
}
