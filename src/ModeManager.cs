/*
 * Refreshes every mode's connected count every 5 seconds while internet is available, and marks
 * all modes ready once connected.
 */
using System.Collections;
using UnityEngine;

public partial class ModeManager : MonoBehaviour
{
	public Mode[] modes;

	private void Start()
	{
		if (MultiplayerParams.Instance._internetAvailable)
		{
			base.StartCoroutine(this.UpdateConnected());
		}
	}

	private IEnumerator UpdateConnected()
	{
		for (int i = 0; i < this.modes.Length; i++)
		{
			this.modes[i].SetConnected(PhotonConnection.Instance.peopleConnected);
		}
		yield return new WaitForSeconds(5f);
		// Each run starts a new instance of itself, giving one refresh every 5 seconds.
		base.StartCoroutine(this.UpdateConnected());
	}

	public void Connected()
	{
		// Stopping first keeps the refresh loop from running twice before it is restarted.
		base.StopAllCoroutines();
		base.StartCoroutine(this.UpdateConnected());
		for (int i = 0; i < this.modes.Length; i++)
		{
			this.modes[i].HasConnected();
		}
	}
}
