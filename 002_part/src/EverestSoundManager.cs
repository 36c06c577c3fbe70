/*
 * Crossfades two ambient sources by character height each frame, after the base class advances its
 * mixer fade: the ground source is at full volume at or below minPeakAltitude, and the peak source
 * is at full volume at or above maxPeakAltitude.
 */
using UnityEngine;
using UnityEngine.Audio;

public class EverestSoundManager : SoundManagerBase 
{
	public AudioSource groundSource;
	public AudioSource peakSource;
	public float minPeakAltitude;
	public float maxPeakAltitude;
	public float groundVolumeAdd;

	override protected void Update()
	{
		base.Update();

		float altitudeRange = this.maxPeakAltitude - this.minPeakAltitude;
		float currentAltitude = GlobalInterfaces.Instance.CharacterUpdateContext.CharacterTransform.position.y;
		float altitudeDiff = this.maxPeakAltitude - currentAltitude;
		// For example, with min 0, max 100 and a height of 25, the ratio is 75/100 = 0.75, so
		// ground plays at 0.75 and peak at 0.25.
		float mixRatio = Mathf.Clamp01(altitudeDiff / altitudeRange);

		groundSource.volume = mixRatio;
		peakSource.volume = (1f - mixRatio);
	}

	float RatioToVolume(float ratio)
	{
		return (1f - ratio) * -30f;
	}

}
