/*
 * Cycles the opponent picture through every sprite under Resources "ProfilePics/" as a
 * slot-machine effect. Speed, running flag, counter and index are static, so the static
 * AnimateProfilePic, SlowAnimation and StopAnimation calls drive whichever instance runs Update.
 * The index keeps its value between instances, so Start shows the picture the last run stopped on.
 */
using UnityEngine;

public partial class ProfilePicMatchAnimator : MonoBehaviour
{
    static float animSpeed;
    static bool _animating;
    static float count;
    static int index;

    public UnityEngine.UI.Image oppPic;
    Sprite[] profilepics;

    static ProfilePicMatchAnimator()
    {
        animSpeed = 25;
    }

    // Start is called before the first frame update
    void Start()
    {
        _animating = false;
        profilepics = Resources.LoadAll<Sprite>("ProfilePics/");
        oppPic.sprite = profilepics[index];
    }

    // Update is called once per frame
    void Update()
    {
        if (_animating)
        {
            count += Time.deltaTime * animSpeed;
            // count grows by animSpeed per second, and index moves on one step each time count
            // passes the next whole number, so at speed 25 about 25 pictures show per second.
            // Going past the last sprite resets both to 0.
            if (count - index >= 1)
            {
                index++;
                if (index >= profilepics.Length)
                {
                    count = 0;
                    index = 0;
                }
                oppPic.sprite = profilepics[index];
            }
        }
    }

    public static void AnimateProfilePic()
    {
        count = 0;
        index = 0;
        _animating = true;
    }

    public static void StopAnimation()
    {
        _animating = false;
        // Stopping also sets the speed for the next run to 30, instead of the initial 25.
        animSpeed = 30;
    }

    public static void SlowAnimation()
    {
        animSpeed = 10;
    }
}
