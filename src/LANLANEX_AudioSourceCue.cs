/*
 * Pairs an audio clip with an optional AudioSource: attaching a source gives it the clip, and
 * IsPlaying reports false while no source is attached.
 */
using UnityEngine;

public class LANLANEX_AudioSourceCue {
	public AudioClip clip { get; set; }
	public AudioSource source { get; set; }
	public bool isStopping { get; set; }
	
	public bool IsPlaying(){
		if (source == null) 
		{
			return false;
		}
		return source.isPlaying;
	}

	public void AddAudioSource ( AudioSource audioSource ) {
		source = audioSource;
		source.clip = clip;
	}

	public void RemoveAudioSource() {
		source = null;
	}
}
