/*
 * Passes a ball's entry into this trigger on to the assigned GoalDetermine's goal check.
 */
using UnityEngine;

public partial class LineOfGoalTrigger : MonoBehaviour
{
	public GoalDetermine opp;

	public void OnTriggerEnter(Collider other)
	{
		// Other colliders are ignored.
		if (other.CompareTag("Ball"))
		{
			this.CheckGoal();
		}
	}

	private void CheckGoal()
	{
		this.opp.CheckGoal();
	}
}
