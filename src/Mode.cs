/*
 * Shows one mode's fee, prize and a connected-player figure, and switches its button label to
 * offline or ready states.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public partial class Mode : MonoBehaviour
{
	public Text feeText, prizeText, buttonText, connectedText;
	public int fee, prize;

	private bool _online;

	private void Start()
	{
		this.feeText.text = this.fee.ToString("n0");
		this.prizeText.text = this.prize.ToString("n0");
	}

	private void OnEnable()
	{
		// Without internet the button reads CONNECT and the count is hidden.
		if (!MultiplayerParams.Instance._internetAvailable)
		{
			this.buttonText.text = "CONNECT";
			this.connectedText.text = "???";
			return;
		}
		this._online = true;
	}

	public void SetConnected(int value)
	{
		// Count is (value + random 50–500) times the entries from this one to the end; value 100,
		// random 200, first of 3 siblings gives 900.
		this.connectedText.text = Mathf.RoundToInt((value + UnityEngine.Random.Range(50f, 500f)) * (base.transform.parent.childCount - base.transform.GetSiblingIndex())).ToString("n0");
	}

	public void HasConnected()
	{
		this.buttonText.text = "PLAY";
	}
}
