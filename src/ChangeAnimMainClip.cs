/*
 * Lets UI events switch the Animation to a named clip and play it, and play sounds whose pitch
 * rises with each call.
 */
using UnityEngine;

public partial class ChangeAnimMainClip : MonoBehaviour
{
    int soundsPlayed;

    public void ChangeMainClip(string ClipName)
    {
        GetComponent<Animation>().clip = GetComponent<Animation>().GetClip(ClipName);

        GetComponent<Animation>().Play();
    }

    public void PlaySound(AudioClip myClip)
    {
        // The pitch is 0.25, 0.35 and 0.4 for the first three sounds, and from the fourth sound on
        // it stays at 0.4.
        if (soundsPlayed == 0) GetComponent<AudioSource>().pitch = 0.25f;
        if (soundsPlayed == 1) GetComponent<AudioSource>().pitch = 0.35f;
        if (soundsPlayed == 2) GetComponent<AudioSource>().pitch = 0.4f;

        soundsPlayed++;

        GetComponent<AudioSource>().clip = myClip;
        GetComponent<AudioSource>().Play();
    }
}
