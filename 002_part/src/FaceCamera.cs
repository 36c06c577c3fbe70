/*
 * Rotates the object so that it faces the main camera each frame. It can aim along the camera's
 * view direction or toward the camera's position, and can use the object's direction from the
 * world origin as up.
 */
using UnityEngine;

public class FaceCamera : MonoBehaviour {

	public bool reverse;
	public bool useCameraPosition;
	public bool usePositionAsUp;
	
	private Vector3 forwardAxis;

	// Update is called once per frame
	void Update () {
		if(useCameraPosition){
			forwardAxis = (Camera.main.transform.position - transform.position).normalized;
		}
		else {
			forwardAxis = Camera.main.transform.forward;
		}

		if(reverse) {
			forwardAxis = -forwardAxis;
		}
			
		if(usePositionAsUp) {
			// Skips near-zero directions, such as the camera sitting on the object, where no
			// rotation could be built.
			if(forwardAxis.sqrMagnitude > 0.1f){
				// At the origin the position has no direction, so world up is used instead.
				if(transform.position.CloseToZeroFast()){
					transform.rotation = (-forwardAxis).LookRotationUpPriority(Vector3.up);
				}
				else{
					transform.rotation = (-forwardAxis).LookRotationUpPriority(transform.position.normalized);
				}
			}
		}
		else {
			if(forwardAxis.sqrMagnitude > 0.1f){
				transform.rotation = (-forwardAxis).LookRotationUpPriority(Vector3.up);
			}
		}
	}
}
