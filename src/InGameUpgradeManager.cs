/*
 * At scene start, scales the receiver's Shoot speed range and horizontal distance range, and sets
 * its left-right factor, using Upgrades entries picked by the saved levels.
 */
using UnityEngine;
using System.Collections;

public partial class InGameUpgradeManager : MonoBehaviour {
	public GameObject Reciver;
	public float[] Upgrades;

	IEnumerator Start()
	{
		// Resuming after the first frame lets other Start methods run first.
		yield return new WaitForEndOfFrame ();
			
		if (!(DataSaveManager.UpgradeLevel is null)) {
			// Each saved level indexes Upgrades; with Upgrades {1, 1.1, 1.25}, level 2 multiplies
			// speed by 1.25.
			Reciver.GetComponent<Shoot> ()._speedMax = Reciver.GetComponent<Shoot> ()._speedMax * Upgrades [DataSaveManager.UpgradeLevel [0]];
			Reciver.GetComponent<Shoot> ()._speedMin = Reciver.GetComponent<Shoot> ()._speedMin * Upgrades [DataSaveManager.UpgradeLevel [0]];
			// Assigned, not multiplied, so the left-right factor's starting value is replaced.
			Reciver.GetComponent<Shoot>().factorLeftRightMultiply = Upgrades[DataSaveManager.UpgradeLevel[1]];
			Reciver.GetComponent<Shoot> ()._distanceMinX = Reciver.GetComponent<Shoot> ()._distanceMinX * Upgrades [DataSaveManager.UpgradeLevel [2]];
			Reciver.GetComponent<Shoot> ()._distanceMaxX = Reciver.GetComponent<Shoot> ()._distanceMaxX * Upgrades [DataSaveManager.UpgradeLevel [2]];
		}
	}
}
