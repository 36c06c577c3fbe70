/*
 * Fades regional ambience in and out by where the player stands on a globe. Start builds one
 * FadeAudioSource per region and a parallel array of region maps, both indexed by the
 * SpecializedSounds enum. Start also caches the player transform, so Start must run before Update.
 * Each Update samples every map at the player's normalized position and asks that region's fader
 * to fade in or out. It then steps every fader by one frame.
 */
using UnityEngine;
using UnityEngine.Audio;

public class GlobeSoundManager : SoundManagerBase 
{
	public AudioSource baseAudioSource;
	public AudioSource desertAudioSource;
	public AudioSource tropicalAudioSource;
	public AudioSource forestAudioSource;
	public AudioSource glaciersAudioSource;
	public float speed = 2f;

	FadeAudioSource[] fadeAudioSources;
	Texture2D[] maps;

	AudioClip pendingSfx;
	bool pendingFadeOut;

	public Texture2D desertMap;
	public Texture2D tropicalMap;
	public Texture2D forestMap;
	public Texture2D glacierMap;

	Transform player;

	override protected void Start()
	{
		base.Start();

		this.player = GlobalInterfaces.Instance.CharacterUpdateContext.CharacterTransform;

		// max is the count of real regions (four here), so it sizes both arrays and bounds the
		// Update loop.
		int typeCount = (int)SpecializedSounds.max;

		this.fadeAudioSources = new FadeAudioSource[typeCount];
		for(int i = 0; i < typeCount; i++)
		{
			FadeAudioSource fadeAudio = new FadeAudioSource();
			fadeAudio.speed = this.speed;
			this.fadeAudioSources[i] = fadeAudio;
		}

		this.fadeAudioSources[(int)SpecializedSounds.desert].audioSource = this.desertAudioSource;
		this.fadeAudioSources[(int)SpecializedSounds.tropical].audioSource = this.tropicalAudioSource;
		this.fadeAudioSources[(int)SpecializedSounds.forest].audioSource = this.forestAudioSource;
		this.fadeAudioSources[(int)SpecializedSounds.glaciers].audioSource = this.glaciersAudioSource;

		this.maps = new Texture2D[typeCount];
		this.maps[(int)SpecializedSounds.desert] = desertMap;
		this.maps[(int)SpecializedSounds.tropical] = tropicalMap;
		this.maps[(int)SpecializedSounds.forest] = forestMap;
		this.maps[(int)SpecializedSounds.glaciers] = glacierMap;
	}
	 
	override protected void Update()
	{
		base.Update();

		// Normalizing turns the world position into a direction from the origin, which serves as
		// the lookup point on the globe maps.
		Vector3 globePosition = player.position.normalized;
		for(int i = 0; i < (int)SpecializedSounds.max; i++)
		{
			Color s = Utils.GlobeSurfaceSample(this.maps[i], globePosition);
			// A red channel of 0.1 or less counts as outside the region, and anything above counts
			// as inside.
			if(s.r <= 0.1f)
			{
				fadeAudioSources[i].FadeOut();
			}
			else
			{
				fadeAudioSources[i].FadeIn();
			}
			fadeAudioSources[i].Update();
		}
	}

	enum SpecializedSounds
	{
		desert,
		tropical,
		forest,
		glaciers,
		max
	}

	/// <summary>
	/// Ramps one source's volume linearly by speed per second; at speed 2, a full fade takes half a
	/// second.
	/// </summary>
	private class FadeAudioSource
	{
		public AudioSource audioSource;
		public float speed = 2f;
		bool pendingFadeIn;
		bool pendingFadeOut;

		public void Update()
		{
			// Fade in is checked first and its flag clears only at full volume, so when both flags
			// are set the fade in completes before any fade out runs.
			if(pendingFadeIn)
			{
				this.audioSource.volume += this.speed * Time.deltaTime;
				
				if(this.audioSource.volume > 0.999f)
				{
					this.audioSource.volume = 1f;
					this.pendingFadeIn = false;
				}
			}
			else if(pendingFadeOut)
			{
				this.audioSource.volume -= this.speed * Time.deltaTime;
				// Below 0.0001 the volume snaps to zero and playback stops, so a later FadeIn must
				// restart it with Play.
				if(this.audioSource.volume < 0.0001f)
				{
					this.audioSource.volume = 0f;
					this.audioSource.Stop();
					this.pendingFadeOut = false;
				}
			}
		}

		public void FadeIn()
		{
			// Play is called only when stopped, so calling FadeIn every frame does not restart the
			// clip.
			if(!this.audioSource.isPlaying)
				this.audioSource.Play();
			this.pendingFadeIn = true;
		}
		public void FadeOut()
		{
			this.pendingFadeOut = true;
		}
	}
}
