using UnityEngine;

public partial class LineOfGoalTrigger : MonoBehaviour
{
	public void OnTriggerEnter(Collider other)
	{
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
