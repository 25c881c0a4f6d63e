/*
 * Makes this horizontal strip one parent-canvas width per child and as tall as its parent. It then
 * turns the layout group back on 0.1 s later, so the children are laid out at the new size.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(HorizontalLayoutGroup))]
public partial class AutoScaler : MonoBehaviour
{
	public GameObject ParentCanvas;

	RectTransform ThisRect;
	RectTransform ParentRect;

	private void Awake()
	{
		base.GetComponent<HorizontalLayoutGroup>().enabled = false;
		this.ThisRect = base.gameObject.GetComponent<RectTransform>();
		this.ParentRect = base.transform.parent.GetComponent<RectTransform>();
		// Width example: a canvas 1080 wide with 3 children gives a strip 3240 wide.
		this.ThisRect.sizeDelta = new Vector2(this.ParentCanvas.GetComponent<RectTransform>().sizeDelta.x * base.gameObject.transform.childCount, this.ParentRect.rect.height);
		base.Invoke("FixHorizontalLayout", 0.1f);
	}

	private void FixHorizontalLayout()
	{
		base.GetComponent<HorizontalLayoutGroup>().enabled = true;
	}
}
