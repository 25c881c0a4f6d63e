/*
 * Plays indexed sound effects on the attached AudioSource, with per-index volume and pitch from
 * SettingsSounds.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public partial class SFX : MonoBehaviour {
	public AudioClip[] audios;
	public SoundSettings[] SettingsSounds;

	AudioSource audioSource;

	void Start()
	{
        audioSource = GetComponent<AudioSource>();
	}

    public void PlaySound(int sound)
    {
        // The same index selects both the clip and its settings, so both arrays need an entry at
        // that index.
        audioSource.PlayOneShot(audios[sound]);
        audioSource.volume = SettingsSounds[sound].Volumee;
        audioSource.pitch = SettingsSounds[sound].Pitchi;
    }
    
    [System.Serializable]
    public partial class SoundSettings
    {
        public float Volumee;
        public float Pitchi;

        public SoundSettings()
        {
            Volumee = 1;
            Pitchi = 1;
        }
    }
}
