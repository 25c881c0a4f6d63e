/*
 * Plays the attached AudioSource's clip as a one-shot on each Play call.
 */
using UnityEngine;

public partial class GainCoinSound : MonoBehaviour {
	AudioSource source;

	void Start () {
		source = GetComponent<AudioSource>();
	}

	public void Play() {

		source.PlayOneShot(source.clip);

	}

}
