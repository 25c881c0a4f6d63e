/*
 * Toggles every GameObject in Items on or off together on each click.
 */
using UnityEngine;

public partial class MainButtonScript : MonoBehaviour
{
	public GameObject[] Items;

	bool IsOpen;

	public void Click()
	{
		if (!this.IsOpen)
		{
			for (int i = 0; i < this.Items.Length; i++)
			{
				this.Items[i].SetActive(true);
				// IsOpen is set inside the loop, so with an empty Items array it never changes.
				this.IsOpen = true;
			}
			return;
		}
		if (this.IsOpen)
		{
			for (int j = 0; j < this.Items.Length; j++)
			{
				this.Items[j].SetActive(false);
				this.IsOpen = false;
			}
		}
	}
}
