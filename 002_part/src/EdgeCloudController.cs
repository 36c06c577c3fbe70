/*
 * Applies a distance-based fade as a "_Alpha" float on each listed material, so every renderer
 * using those materials fades together.
 */
using UnityEngine;

public class EdgeCloudController : MonoBehaviour {
	public Transform center;
	
	public float fadeStartRadius = 100;
	public float fadeWidth = 300;
	
	[Range(0,1)]
	public float maxCloudAlpha = 1;
	
	private Vector3 playerPosition;
	private Vector3 toPlayer;
	private float playerDistance;
	public Material[] edgeCloudMaterials;
	private float particleAlpha;
	
	private float toStart;
	
	// Use this for initialization
	void Start () {
		if (center == null) {
			center = this.transform;
		}
	}
	
	// Update is called once per frame
	void Update () {
		UpdateParticleColor ();
	}
	
	void UpdateParticleColor () {
		playerPosition = GlobalInterfaces.Instance.CharacterUpdateContext.CharacterTransform.position;
		toPlayer = center.position - playerPosition;
		toPlayer.y = 0;
		playerDistance = toPlayer.magnitude;
		toStart = playerDistance - fadeStartRadius;
		
		// Alpha is 0 inside fadeStartRadius and reaches maxCloudAlpha at fadeStartRadius plus
		// fadeWidth.
		particleAlpha = Mathf.Clamp01 (toStart / fadeWidth) * maxCloudAlpha;

		for (int i = 0; i < edgeCloudMaterials.Length; i++) {
			edgeCloudMaterials[i].SetFloat("_Alpha", particleAlpha);
		}
	}
}
