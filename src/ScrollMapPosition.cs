/*
 * Scrolls this object vertically toward a target Y taken from startMarker and a level position.
 * Update moves it 10% of the remaining distance each frame and stops within 1 unit of the target.
 * StopAutoScroll also stops it after 0.9 seconds.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Security.Cryptography;
using UnityEngine.UI;

public partial class ScrollMapPosition : MonoBehaviour{
	public Transform startMarker;

	bool startScroll;
	float EndPosition;
	float CameraCenterY;

	void Start(){

	}

	void Update(){

		if(startScroll)
		{
			transform.position = Vector3.Lerp (transform.position, new Vector3 (transform.position.x, EndPosition, transform.position.z), 0.1f);

			if (Mathf.Abs (EndPosition - transform.position.y) <= 1f) {
				startScroll = false;
			}


		}

	}


	public void SetDataa(float currLevelpos) 
	{

		CameraCenterY = startMarker.transform.position.y;


		EndPosition = transform.position.y -(CameraCenterY +currLevelpos);

		startScroll = true;

	}

	public IEnumerator StopAutoScroll(){
		yield return new WaitForSeconds (0.9f);
		startScroll = false;
	}
}
