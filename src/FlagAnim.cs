/*
 * Cycles an Image through the Flags sprites, advancing every speed seconds and wrapping after the
 * last.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class FlagAnim : MonoBehaviour {
    public Sprite[] Flags;
    public float speed;

    int currflag;

    private void Start()
    {
        InvokeRepeating("SwitchFlag", speed, speed);

    }

    private void SwitchFlag()
    {
        // currflag starts at 0, so the first switch shows Flags[1].
        currflag++;
        if (currflag >= Flags.Length)
        {
            currflag = 0;
        }
        GetComponent<Image>().sprite = Flags[currflag];
    }
}
