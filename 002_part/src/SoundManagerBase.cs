/*
 * Fades the mixer's exposed BackgroundVOVolume parameter between 0 and silence over fadeDuration
 * seconds. setBackgroundSounds starts a fade. Update advances it, so subclasses must call
 * base.Update. Instance finds a manager in the scene on first use and caches it.
 */
using UnityEngine;
using UnityEngine.Audio;

public class SoundManagerBase : MonoBehaviour
{
	public AudioMixer mainMixer;

	public float fadeDuration = 1f;
	public EasingType fadeEasingType;

	public float silence = -40f;

	bool isFading = false;
	float fadeStartTime;
	float fadeEndTime;
	bool pendingOn;

	static SoundManagerBase instance;
	public static SoundManagerBase Instance
	{
		get
		{
			if(instance == null)
			{
				instance = FindObjectOfType<SoundManagerBase>();
			}
			return instance;
		}
	}

	virtual protected void Start()
	{
		if(this.mainMixer == null)
		{
			if (Debug.isDebugBuild) 
			{
				Debug.Log("Audio mixer wasn't set up!");
			}
			return;
		}
	}

	public void setBackgroundSounds(bool on)
	{
		if(this.mainMixer == null)
		{
			if (Debug.isDebugBuild) 
			{
				Debug.Log("Audio mixer wasn't set up!");
			}
			return;
		}

		this.pendingOn = on;
		this.isFading = true;
		this.fadeStartTime = Time.time;
		this.fadeEndTime = this.fadeStartTime + this.fadeDuration;
	}

	virtual protected void Update()
	{
		if(this.isFading)
		{
			if(Time.time >= this.fadeStartTime)
			{
				// Once the end time passes, the exact end value is written and fading stops.
				if(Time.time >= this.fadeEndTime)
				{
					if(this.pendingOn)
					{
						this.mainMixer.SetFloat("BackgroundVOVolume", 0f);
					}
					else
					{
						this.mainMixer.SetFloat("BackgroundVOVolume", silence);
					}
					this.isFading = false;
				}
				else
				{
					// Elapsed fraction of the fade, from 0 at the start to just under 1.
					float ratio = (Time.time - this.fadeStartTime) / (this.fadeEndTime - this.fadeStartTime);

					float volume;

					// With silence -40 and an eased value of 0.25, fading on gives -40 + 10 = -30,
					// while fading off gives -10.
					if(this.pendingOn)
						volume = this.silence - (this.silence * Easing.EaseIn(ratio, this.fadeEasingType));
					else
						volume = (this.silence) * Easing.EaseIn(ratio, this.fadeEasingType);

					this.mainMixer.SetFloat("BackgroundVOVolume", volume);
				}
			}
		}
	}
}
