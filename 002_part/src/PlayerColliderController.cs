/*
 * Scales the player's floor collider to the globe radius minus a water depth that eases toward the
 * current surface type's target depth.
 */
using UnityEngine;

public abstract class FloorCollider : MonoBehaviour
{
	public abstract float SmoothedCurrentDepth {
		get;
	}
}

public class PlayerColliderController : FloorCollider
{
	public GlobeAreaSurfaceType globeAreaSurfaceType;
	public SharedProperties sharedProperties;
	Vector3 localScale = new Vector3(1,1,1);
	public float maxWaterDepthOffset = 30f;
	public float changeSpeed = 30f;

	float smoothedCurrentDepth = 0;
	Vector3 previousScale;
	public override float SmoothedCurrentDepth {
		get {
			return smoothedCurrentDepth;
		}
	}



	void Start ()
	{
		previousScale = transform.localScale;
	}
	
	void FixedUpdate () {
		float targetDepth = globeAreaSurfaceType.areaSurfaceType.waterDepthRatio* maxWaterDepthOffset;
		
		float diff = targetDepth - smoothedCurrentDepth;
		// Only rises are rate-limited: with changeSpeed 30 and a 0.02 s step, depth grows by at
		// most 0.6 per step, while a shallower target is reached at once.
		float maxDiff = changeSpeed * Time.deltaTime;
		if(diff>maxDiff)
			diff = maxDiff;
		smoothedCurrentDepth+=diff;

		float currentRadius = sharedProperties.EarthSize - smoothedCurrentDepth;

		Vector3 targetScale = localScale * currentRadius;

		if(transform.localScale!=targetScale)
			transform.localScale = targetScale;
	}
}
