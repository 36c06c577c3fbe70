/*
 * Plays a trigger area's clips when a Player-tagged collider enters. A coroutine then watches the
 * AudioSource each frame. It reports each finished clip through AudioFinished. While the player
 * stays and autoPlayNextAudio is set, it starts the next clip after autoPlayPauseBetweenClips
 * seconds. The coroutine ends when the player has left and the audio is silent, or when autoplay
 * is off. coroutineRunning keeps a second watcher from starting. Subclasses hook in through the
 * virtual members.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(AudioSource))]
public class SoundAreaHandler : MonoBehaviour 
{
	public AudioClip[] audioClips;
	public bool disableAfterPlaying;
	public float autoPlayPauseBetweenClips = 5f;
	public bool autoPlayNextAudio;
	public AudioSource audioSource;

	public float radius = 30f;

	//				TRACKING
	public string trackingAtomType;
	public string trackingAtomLabel;

	bool playerInside;
	float playerLeftTime;
	float playerEnterTime;

	bool coroutineRunning;

	bool wasPlaying;

	/// <summary>
	/// Starts at -1 so the first clip played is index 0.
	/// </summary>
	int currentAudioClip = -1;

	virtual public void Start()
	{
		if (audioSource == null) 
		{
			audioSource = GetComponent<AudioSource>();
		}
	}

	void OnTriggerEnter(Collider other)
	{
		// The playerInside check ignores extra enter events while the player is already counted as
		// inside.
		if (other.gameObject.CompareTag ("Player") && enabled && !playerInside) 
		{
			playerInside = true;
			playerEnterTime = Time.time;
			if (!audioSource.isPlaying) {
				PlayRandomClip();
			}
			if(!coroutineRunning)
			{
				StartCoroutine(PlaySoundCoroutine());
			}
		}
	}

	void OnTriggerExit(Collider other)
	{
		if (other.gameObject.CompareTag ("Player") && enabled && playerInside) 
		{
			playerInside = false;
			playerLeftTime = Time.time;
		}
	}

	virtual protected void PlaySound()
	{
		if(audioClips.Length <= 0)
		{
			return;
		}

		if (!audioSource.isPlaying) {
			PlayRandomClip();
		}
		if(!coroutineRunning)
		{
			StartCoroutine(PlaySoundCoroutine());
		}
	}

	virtual protected void StopSound()
	{
		audioSource.Stop();
	}

	virtual protected void AudioStarted()
	{
	}

	virtual protected void AudioFinished()
	{
	}
	
	void PlayRandomClip()
	{
		// Clips play in order, not at random: with three clips, the indices run 0, 1, 2, 0.
		currentAudioClip = (currentAudioClip + 1) % audioClips.Length;
		audioSource.clip = audioClips[currentAudioClip];
		audioSource.Play();

		if (!string.IsNullOrEmpty(trackingAtomType) && !string.IsNullOrEmpty(trackingAtomLabel)) 
		{
			CustomEvents.FireTrackingEvent("atom", trackingAtomType, trackingAtomLabel, currentAudioClip);
		}
		AudioStarted ();
	}

	IEnumerator PlaySoundCoroutine()
	{
		this.coroutineRunning = true;
		if (Debug.isDebugBuild) 
		{
			Debug.Log ("Source Area Player Coroutine Started");
		}
		wasPlaying = audioSource.isPlaying;

		// A huge negative stop time makes the pause look long enough already, so an idle source
		// with autoplay starts a clip on the first check.
		float audioStoppedTime = -1e+13f;
		do
		{
			// This is true only on the frame the source goes from playing to stopped.
			if(wasPlaying != audioSource.isPlaying && !audioSource.isPlaying)
			{
				AudioFinished();
				audioStoppedTime = Time.time;
				if(!playerInside)
				{
					break;
				}
			}

			if(!audioSource.isPlaying)
			{
				float timeSinceLastClip = Time.time - audioStoppedTime;
				if(playerInside)
				{
					if(autoPlayNextAudio)
					{
						if(timeSinceLastClip >= autoPlayPauseBetweenClips)
						{
							PlayRandomClip();
						}
					}
					else
					{
						break;
					}
				}
				else
				{
					// Reached when the player is outside and the source was already silent, with
					// no stop transition seen this frame.
					AudioFinished();
					break;
				}
			}
			wasPlaying = audioSource.isPlaying;

			yield return null;

		}
		while(true);

		if (Debug.isDebugBuild) 
		{
			Debug.Log ("Source Area Player Coroutine Ended");
		}
		this.coroutineRunning = false;
		// Disabling makes OnTriggerEnter ignore later entries, since it checks enabled.
		if(disableAfterPlaying)
			this.enabled = false;
	}

	void OnDrawGizmos()
	{
		Gizmos.DrawWireSphere(transform.position, this.radius);
	}
}
