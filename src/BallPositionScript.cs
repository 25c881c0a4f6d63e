/*
 * Component whose Start and Update are empty, so attaching it does nothing.
 */
using UnityEngine;

public class BallPositionScript : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}
}
