/*
 * While the player glides, sweeps a sphere from an offset point along the transform's negative
 * forward axis. It fires a hang glider bailout when the sphere hits world or environment objects.
 * gliding follows the same two events as the collision script, and OnDrawGizmos draws the same
 * path.
 */
using UnityEngine;

public class HangGliderForwardFeeler : MonoBehaviour
{
	private bool gliding = false;

	public float feelerLength = 5f;
	public float sphereRadius = 0.3f;
	public Vector3 localOffset = Vector3.zero;
	/// <summary>
	/// Lets the cast run even when not gliding.
	/// </summary>
	public bool debugAlwaysUpdateSphere = false;

	void OnEnable ()
	{
		CustomEvents.PlayerHangGliderJumpDone += CustomEvents_PlayerHangGliderJumpDone;
		CustomEvents.PlayerHangGliderStopColliding += CustomEvents_PlayerHangGliderStopColliding;
	}

	void OnDisable ()
	{
		CustomEvents.PlayerHangGliderJumpDone -= CustomEvents_PlayerHangGliderJumpDone;
		CustomEvents.PlayerHangGliderStopColliding -= CustomEvents_PlayerHangGliderStopColliding;
	}

	void CustomEvents_PlayerHangGliderStopColliding (GameObject player)
	{
		gliding = false;
	}

	void CustomEvents_PlayerHangGliderJumpDone (GameObject player)
	{
		gliding = true;
	}

	void Update ()
	{
		if (gliding || debugAlwaysUpdateSphere) {
			Vector3 start = transform.TransformPoint (localOffset);
			Vector3 target = start + -transform.forward.normalized * feelerLength;
			// target minus start is -forward times feelerLength, so direction equals -forward.
			Vector3 direction = (target - start).normalized;
			RaycastHit hit;
			// look from our position to a spot in front
			if (Physics.SphereCast (start, sphereRadius, direction, out hit, feelerLength, Utils.worldAndEnvObjectsRayCastMask)) {
				if(Debug.isDebugBuild)
					Debug.Log ("FORWARD FEELER Detected a mountain ahead, bailing");
				// gliding is not cleared here, so the event fires on every frame the cast hits
				// until a stop-colliding event arrives.
				CustomEvents.FireHangGliderBailout();				
			}
		}
	}

	void OnDrawGizmos ()
	{
		// Draws the cast path as a line and a wire sphere at its far end.
		if(Debug.isDebugBuild) {
			Vector3 start = transform.TransformPoint (localOffset);
			Vector3 target = start + -transform.forward.normalized * feelerLength;
			Gizmos.color = Color.blue;
			Gizmos.DrawLine (start, target);
			Gizmos.DrawWireSphere(target, sphereRadius);
		}
	}
	
}
