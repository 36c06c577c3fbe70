/*
 * Plays splash and moving-in-water sounds from jump, water and moving events. A splash plays on
 * entering water, except while jumping or before minTimeBeforeSoundsAreAllowed after Start. It
 * also plays on a jump begin or end that happens in water. Update starts the movement loop when
 * moving, in water and not jumping. Leaving water, stopping or jumping fades it out over 0.3
 * seconds with FadeVolume.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WaterSoundsManager : MonoBehaviour {
    public AudioSource movingInWaterAudioSource;
    public AudioSource splashAudioSource;

    /// <summary>
    /// Filled in Start with the non-null assigned sources and read by PlayingAudio.
    /// </summary>
    private List<AudioSource> audioSources = new List<AudioSource>();

    /// <summary>
    /// Captured from the source in Start and restored before each replay, because FadeVolume leaves
    /// the volume at 0.
    /// </summary>
    public float movingStartVolume = 1f;

	public float lastWaterTransitionTime = 0;
	public float lastMovingTransitionTime = 0;

    public bool inWater = false;
	public bool moving = false;
    public bool jumping = false;

	public bool playingAudio = false;

	//Don't play audio effects before the amount of time from level start
	public float minTimeBeforeSoundsAreAllowed = 0.5f;
	/// <summary>
	/// Time at Start, used for the startup splash delay.
	/// </summary>
	private float startTime;

	/// <summary>
	/// Returns true if any registered source is playing. It returns false when the list is empty.
	/// </summary>
	protected bool PlayingAudio()
    {
        bool isPlaying = false;
        for (int i = 0; i < audioSources.Count; i++)
        {
            AudioSource s = audioSources[i];
            if (s.isPlaying)
            {
                isPlaying = true;
            }
        }

        return isPlaying;
    }

	void OnEnable()
    {
        CustomEvents.JumpBegin += CustomEvents_JumpBegin;
        CustomEvents.JumpEnd += CustomEvents_JumpEnd;
        CustomEvents.PlayerWaterStateChange += this.WaterStateChanged;
        CustomEvents.PlayerMovingStateChange += this.MovingStateChagned;
    }

    void OnDisable()
    {
        CustomEvents.JumpBegin -= CustomEvents_JumpBegin;
        CustomEvents.JumpEnd -= CustomEvents_JumpEnd;
        CustomEvents.PlayerWaterStateChange -= this.WaterStateChanged;
        CustomEvents.PlayerMovingStateChange -= this.MovingStateChagned;
    }

    void CustomEvents_JumpBegin(GameObject source, JumpDetails details)
    {
        // The jumping flag suppresses the entry splash and the loop restart in Update until
        // JumpEnd.
        jumping = true;
        if (inWater)
        {
			//Play the splash when we leave the water
            splashAudioSource.Play();
            if (movingInWaterAudioSource.isPlaying)
            {
                StartCoroutine(FadeVolume(movingInWaterAudioSource, 0.3f));
            }
        }
    }

    void CustomEvents_JumpEnd(GameObject source, JumpDetails details)
    {
        jumping = false;
        // The landing splash is skipped if the takeoff splash is still playing.
        if (inWater && !splashAudioSource.isPlaying)
        {
            splashAudioSource.Play();
        }
    }

    public void WaterStateChanged(bool inWater)
    {
		float transitionDelta = Time.time - lastWaterTransitionTime;

        // The entry splash needs the player to be in water, not mid-jump, the splash idle, and the
        // startup delay passed.
        if (inWater && !jumping && !splashAudioSource.isPlaying && Time.time >= startTime + minTimeBeforeSoundsAreAllowed)
        {
            splashAudioSource.Play();
        }

		if (!inWater && movingInWaterAudioSource.isPlaying)
		{
			StartCoroutine(FadeVolume(movingInWaterAudioSource, 0.3f));
		}

        this.inWater = inWater;
    }

	public IEnumerator FadeVolume (AudioSource source, float length)
	{
		float startTime = Time.time;
		// Waits one frame before reading elapsed time, so the first volume step is already past 0.
		yield return null;

		// Eases from the volume at fade start down to 0. With length 0.3, percentDone reaches 0.5
		// at 0.15 seconds.
		IController volumeController = new EaseOutController(source.volume, 0, EasingType.Cirtular);

		while (true)
		{
			float ellapsed = Time.time - startTime;
			float percentDone = Mathf.Clamp01(ellapsed / length);
			source.volume = volumeController.GetValue(percentDone);

			//Audio is currently playing but we are moving towards the end
			//Once the volume is low enough we can stop the audio
			if (percentDone >= 1)
			{
				// The source stops only once the fade is complete, and its volume is left at 0.
				source.Stop();
				break;
			}

			yield return null;
		}
	}
    public void MovingStateChagned(bool moving)
    {
		float transitionDelta = Time.time - lastMovingTransitionTime;
        this.moving = moving;

		if (!this.moving && movingInWaterAudioSource.isPlaying)
        {
            StartCoroutine(FadeVolume(movingInWaterAudioSource, 0.3f));
        }
    }

	// Use this for initialization
	void Start () {

        if (movingInWaterAudioSource != null)
        {
            audioSources.Add(movingInWaterAudioSource);
            movingStartVolume = movingInWaterAudioSource.volume;
        }
        if (splashAudioSource != null)
        {
            audioSources.Add(splashAudioSource);
        }

		startTime = Time.time;
	}
	
	/// <summary>
	/// The loop restarts only when it is not already playing, and starts at full volume.
	/// </summary>
	void Update () {
        if (moving && inWater && !jumping && !movingInWaterAudioSource.isPlaying)
        {
            movingInWaterAudioSource.volume = movingStartVolume;
            movingInWaterAudioSource.Play();
        }

	}
}
