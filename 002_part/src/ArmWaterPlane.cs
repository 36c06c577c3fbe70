/*
 * Keeps a plane on the surface of a sphere centred at the world origin, directly under or over the
 * followed transform, facing along the camera's forward with the surface normal as up. It grows
 * the plane to its authored size over 0.2 seconds when that transform comes within drawRadius of
 * the plane, and shrinks it to zero when it moves away. Start records the authored x scale as the
 * full size and then hides everything. When growth finishes, the WaterPlane component is switched
 * on; when shrinking finishes, the child's renderer is switched off.
 */
using UnityEngine;

public class ArmWaterPlane : MonoBehaviour {

	public SharedProperties sharedProperties;
	public float surfaceOffset = 1f;

	public Transform attachTo;
	public bool draw;
	public float drawRadius = 5f;
	/// <summary>
	/// Exit threshold relative to drawRadius. With drawRadius 5 and exitPercent 1.1 the plane
	/// appears below 5 but only hides past 5.5, so a distance hovering near 5 does not toggle it
	/// every frame.
	/// </summary>
	public float exitPercent = 1.1f;
	public float distanceToSurface;

	WaterPlane scalingScript;

	float initialScale = 1f;
	float startScale = 1f;
	float targetScale = 1f;
	float startTime;
	bool atTargetScale = true;
	bool turnOnFadeWhenDone;
	bool turnOffDrawWhenDone;
	public GameObject child;

	void Start () {
		if (attachTo == null) {
			attachTo = transform.parent;
		}
		scalingScript = GetComponent<WaterPlane>();
		child = transform.GetChild(0).gameObject;

		// Only x is read, so the scale is treated as uniform.
		initialScale = transform.localScale.x;
		startScale = transform.localScale.x;
		targetScale = transform.localScale.x;
		child.GetComponent<Renderer>().enabled = false;
		transform.localScale = Vector3.zero;
		scalingScript.enabled = false;
	}
	void Update () {
		// Direction from the origin to the followed transform; scaling it by EarthSize puts the
		// plane on the sphere beneath that point.
		Vector3 posOnSurface = attachTo.position.normalized;
		transform.position = posOnSurface * sharedProperties.EarthSize;

		Vector3 forward = Camera.main.transform.localToWorldMatrix.GetColumn(2);
		transform.rotation = Utils.LookRotationUpPriority(forward, posOnSurface);

		float distToCharacter = Vector3.Distance(transform.position, attachTo.position);
		distanceToSurface = distToCharacter;

		if (draw) {
			if (distToCharacter > drawRadius * exitPercent) {
				draw = false;
				// Shrinking starts from the current scale, so leaving in the middle of a growth
				// reverses smoothly without a jump.
				startScale = transform.localScale.x;
				targetScale = 0f;
				startTime = Time.time;
				scalingScript.enabled = false;
				turnOnFadeWhenDone = false;
				turnOffDrawWhenDone = true;
				atTargetScale = false;
			}
		}
		else {
			if (distToCharacter < drawRadius) {
				draw = true;
				child.GetComponent<Renderer>().enabled = true;
				startScale = transform.localScale.x;
				targetScale = initialScale;
				startTime = Time.time;
				turnOnFadeWhenDone = true;
				turnOffDrawWhenDone = false;
				atTargetScale = false;
			}
		}

		if (!atTargetScale) {
			float timeSpent = Time.time - startTime;
			// Fixed 0.2 second transition. Growing from 0 to an initialScale of 2, after 0.1
			// seconds the percent is 0.5 and the scale is 1.
			float expansionPercent = timeSpent / 0.2f;

			if (expansionPercent >= 1f) {
				if (turnOnFadeWhenDone) {
					scalingScript.enabled = true;
					turnOnFadeWhenDone = false;
				}
				if (turnOffDrawWhenDone) {
					child.GetComponent<Renderer>().enabled = false;
					turnOffDrawWhenDone = false;
				}
				atTargetScale = true;
				// Snaps to the exact target so the lerp's last frame cannot overshoot or stop
				// short.
				transform.localScale = new Vector3(targetScale, targetScale, targetScale);
			}
			else {
				float scale = Mathf.Lerp(startScale, targetScale, expansionPercent);
				transform.localScale = new Vector3(scale, scale, scale);
			}
		}
	}

	void OnDrawGizmos () {
		Gizmos.DrawWireSphere(attachTo.transform.position, drawRadius);
	}
}
