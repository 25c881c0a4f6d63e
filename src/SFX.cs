using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public partial class SFX : MonoBehaviour {

	void Start()
	{
        audioSource = GetComponent<AudioSource>();
	}

    public void PlaySound(int sound)
    {
        audioSource.PlayOneShot(audios[sound]);
        audioSource.volume = SettingsSounds[sound].Volumee;
        audioSource.pitch = SettingsSounds[sound].Pitchi;
    }
    
    [System.Serializable]
    public partial class SoundSettings
    {
        public SoundSettings()
        {
            Volumee = 1;
            Pitchi = 1;
        }
    }
}
