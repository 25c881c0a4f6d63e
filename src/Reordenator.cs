using UnityEngine;

[ExecuteInEditMode]
public partial class Reordenator : MonoBehaviour {
    int lastChilds;

    // Use this for initialization
    void Start ()
    {
        lastChilds = transform.childCount;
	}
	
	// Update is called once per frame
	void Update ()
    {
        if (lastChilds < transform.childCount)
        {
            transform.GetChild(transform.childCount - 1).SetAsFirstSibling();
        }

        lastChilds = transform.childCount;
    }
}
