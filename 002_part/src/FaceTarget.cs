/*
 * Yaws the object toward a target while keeping its up axis pointing away from the world origin.
 */
using UnityEngine;

public class FaceTarget : MonoBehaviour {

	public Transform target;

	public bool reverse;

	// Update is called once per frame
	void Update () {
		
		Vector3 toTarget = target.position - transform.position;

		Vector3 direction = toTarget.normalized;

		if(reverse) {
			direction = -direction;
		}

		Vector3 upVector = transform.position.normalized;

		Vector3 rightAxis = Vector3.Cross (upVector, direction).normalized;

		// fix up
		if(toTarget.magnitude > 0.001f) {
			// Crossing twice projects the aim onto the plane at right angles to up; at (0,10,0)
			// aiming at (5,10,0) this gives right (0,0,-1) and forward (1,0,0).
			direction = Vector3.Cross (rightAxis, upVector);

			transform.rotation = Quaternion.LookRotation (direction, upVector);		
		}
	}
}
