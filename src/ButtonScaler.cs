/*
 * While the left mouse button is held, eases the EventSystem's selected object toward DesiredScale
 * each frame, if it is tagged UIZoomable, and remembers it. After the button is released, the
 * remembered object eases back toward unit scale.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public partial class ButtonScaler : MonoBehaviour
{
	public Vector3 DesiredScale;

	Transform currSelected;
	Transform LastSelected;
	
	private void Start()
	{
	}

	private void Update()
	{
		if (Input.GetMouseButton(0))
		{
			if (this.currSelected != null && this.LastSelected != null && this.LastSelected != this.currSelected)
			{
				this.LastSelected.localScale = Vector3.one;
			}
			if (EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject.tag == "UIZoomable")
			{
				this.currSelected = EventSystem.current.currentSelectedGameObject.transform;
				// A factor of deltaTime × 10 is about 0.167 at 60 fps, so each frame closes
				// roughly a sixth of the remaining gap.
				this.currSelected.localScale = Vector3.Lerp(this.currSelected.localScale, this.DesiredScale, Time.deltaTime * 10f);
				this.LastSelected = this.currSelected;
			}
		}
		else if (this.LastSelected != null)
		{
			this.LastSelected.localScale = Vector3.Lerp(this.currSelected.localScale, Vector3.one, Time.deltaTime * 10f);
		}
	}
}
