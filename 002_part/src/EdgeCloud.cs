/*
 * Fades a particle cloud in as the player moves horizontally away from a centre point, by setting
 * the alpha of every cached particle each frame.
 */
using UnityEngine;

public class EdgeCloud : MonoBehaviour {
	public Transform center;
	
	public float fadeStartRadius = 100;
	public float fadeWidth = 300;
	
	[Range(0,1)]
	public float maxCloudAlpha = 1;
	
	private Vector3 playerPosition;
	private Vector3 toPlayer;
	private float playerDistance;
	private float particleAlpha;
	
	private float toStart;
	
	ParticleSystem cloudParticleSystem;
	ParticleSystem.Particle[] newParticles;
	
	// Use this for initialization
	void Start () {
		if (center == null) {
			center = this.transform;
		}
		
		cloudParticleSystem = GetComponent<ParticleSystem>();
		// The buffer is sized and filled once, so only particles alive at Start are affected. Each
		// frame, SetParticles writes those captured particles back with the new colour.
		newParticles = new ParticleSystem.Particle[cloudParticleSystem.particleCount];
		cloudParticleSystem.GetParticles (newParticles);
	}
	
	// Update is called once per frame
	void Update () {
		UpdateParticleColor ();
	}
	
	Color newColor = new Color();
	void UpdateParticleColor () {
		playerPosition = GlobalInterfaces.Instance.CharacterUpdateContext.CharacterTransform.position;
		toPlayer = center.position - playerPosition;
		toPlayer.y = 0;
		playerDistance = toPlayer.magnitude;
		toStart = playerDistance - fadeStartRadius;
		
		// Alpha is 0 within fadeStartRadius and ramps linearly over fadeWidth. For example, at 250
		// units it is (250 - 100) / 300 = 0.5 of maxCloudAlpha, reaching the maximum at 400.
		particleAlpha = Mathf.Clamp01 (toStart / fadeWidth) * maxCloudAlpha;
		
		newColor = cloudParticleSystem.startColor;
		newColor.a = particleAlpha;
		
		for (int i = 0; i < newParticles.Length; i++) {
			newParticles[i].color = newColor;
		}
		
		cloudParticleSystem.SetParticles (newParticles, newParticles.Length);
	}
}
