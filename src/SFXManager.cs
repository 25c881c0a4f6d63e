// Sound effects of the online match, one clip per SFX_CLIP, played on the object's AudioSource.
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class SFXManager : MonoBehaviour
{
    public enum SFX_CLIP { WHISTLE_SHORT, WHISTLE_LONG, WIND_WHISTLE, WIN_SOUND, LOSE_SOUND }

    public AudioClip[] clips;

    AudioSource audioSource;

    void Awake()
    {
        audioSource = GetComponent<AudioSource>();
    }

    public void PlaySound(SFX_CLIP clip)
    {
        audioSource.PlayOneShot(clips[(int)clip]);
    }
}
