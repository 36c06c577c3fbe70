/*
 * Keeps a water plane on the surface next to the followed object and scales it in and out. Each
 * frame it sets the position from the surface and floor depth, turns it toward the camera's
 * forward axis, and measures its distance to the followed object. Entering drawRadius starts a
 * grow back to the initial scale that enables WaterPlane when done. Leaving drawRadius *
 * exitPercent starts a shrink to zero that hides the child renderer when done.
 */
using UnityEngine;

public class LocalWaterPlanes : MonoBehaviour {
	public Transform surfaceTransform;
	public Transform attachTo;
    public bool draw = false;

    public float surfaceOffset = 1;
    public float drawRadius = 5;
	public float exitPercent = 1.1f;
	public float updateScalingTime = 0.2f;

	public float distanceToSurface;

	private float initialScale = 1;
	private float startScale = 1;
	private float targetScale = 1;
	private bool atTargetScale = true;

	public FloorCollider floorCollider;

	private WaterPlane scalingScript;
	private float startTime;

	private bool turnOnFadeWhenDone = false;
	private bool turnOffDrawWhenDone = false;

	public GameObject child;

	public bool projectAlongGroundNormal = false;
	private LayerMask raycastLayerMask;

    void Start () {
		if(attachTo == null){
			attachTo = transform.parent;
		}

		floorCollider = Object.FindObjectOfType<FloorCollider>();

		scalingScript = GetComponent<WaterPlane>();

		child = transform.GetChild(0).gameObject;

		initialScale = transform.localScale.x;
		startScale = transform.localScale.x;
		targetScale = transform.localScale.x;

		// This is to get around lighting bug, and also enables more control over VFX (like turning off outside)
		child.GetComponent<Renderer>().enabled = false;
		// Starts hidden at zero scale, so it appears only after the first frame inside drawRadius.
		transform.localScale = Vector3.zero;
		scalingScript.enabled = false;

		raycastLayerMask = Utils.worldRayCastMask;
	}

	// Update is called once per frame
	void Update () 
	{
		Vector3 upDir = (Vector3)surfaceTransform.localToWorldMatrix.GetColumn(1).normalized;
		Vector3 pos = surfaceTransform.position + surfaceTransform.up * floorCollider.SmoothedCurrentDepth;
		// Flattens the followed position onto the surface plane, which is raised by the smoothed
		// floor depth, then lifts it by surfaceOffset along the surface up.
		Vector3 offsetPos = Vector3.ProjectOnPlane(attachTo.position - pos, upDir) + pos + upDir * surfaceOffset;

		transform.position = offsetPos;

        // Column 2 is the camera's forward axis.
        var camUpDir = ((Vector3)(Camera.main.transform.localToWorldMatrix.GetColumn(2)).normalized);

        // Rotate to face direction camera is facing
        if (!projectAlongGroundNormal) {
            transform.rotation = surfaceTransform.rotation;
        }
        else {
            // Casts from 10 units above, down as far as 1000 units on the world mask. A hit normal
            // replaces the surface up.
            Ray groundRay = new Ray(transform.position + transform.up * 10, -transform.up);
            RaycastHit groundRayHit;
            if (Physics.Raycast(groundRay, out groundRayHit, 1000, raycastLayerMask)) {
                upDir = groundRayHit.normal;
            }
        }
        transform.rotation = Utils.LookRotationUpPriority(camUpDir, upDir);

		Vector3 distVect = transform.position - attachTo.position;
		// Measured in parent-local units, so the parent's scale changes the result.
		distanceToSurface = transform.parent.worldToLocalMatrix.MultiplyVector(distVect).magnitude;

        if (draw) {
			// The larger exit radius adds hysteresis: with radius 5 and exitPercent 1.1, the plane
			// appears inside 5 and leaves beyond 5.5.
			if(distanceToSurface > (drawRadius * exitPercent)){
				draw = false;
				startScale = transform.localScale.x;
				targetScale = 0;
                startTime = Time.time;
				scalingScript.enabled = false;
                turnOnFadeWhenDone = false;
                turnOffDrawWhenDone = true;
                atTargetScale = false;
            }
        } else if (distanceToSurface < drawRadius) {
			draw = true;
			child.GetComponent<Renderer>().enabled = true;
			startScale = transform.localScale.x;
			targetScale = initialScale;
			startTime = Time.time;
			turnOnFadeWhenDone = true;
            turnOffDrawWhenDone = false;
            atTargetScale = false;
        }

		if(!atTargetScale){
			float currentTime = Time.time - startTime;
			// Example: with updateScalingTime 0.2, after 0.1 s the scale is halfway. Because a
			// grow or shrink starts from the current scale, reversing mid-way carries on from
			// there.
			float percent = currentTime / updateScalingTime;

			if(percent >= 1){
				if(turnOnFadeWhenDone){
					scalingScript.enabled = true;
					turnOnFadeWhenDone = false;
				}

				if(turnOffDrawWhenDone){
					child.GetComponent<Renderer>().enabled = false;
					turnOffDrawWhenDone = false;
				}

				atTargetScale = true;
				transform.localScale = new Vector3(targetScale, targetScale, targetScale);
			}
			else {
				float scale = Mathf.Lerp(startScale, targetScale, percent);
				transform.localScale = new Vector3(scale, scale, scale);
			}
		}
	}

	void OnDrawGizmos(){
		Gizmos.DrawWireSphere(attachTo.transform.position, drawRadius);
	}
}
