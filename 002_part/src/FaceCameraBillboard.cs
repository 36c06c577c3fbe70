/*
 * Keeps the object parallel to the camera's view plane, matching the camera's roll.
 */
using UnityEngine;

public class FaceCameraBillboard : MonoBehaviour {

	// Update is called once per frame
	void Update () {
        // Column 1 of the camera's local-to-world matrix is its world up axis, and column 2 is its
        // forward axis, which is negated so the object's front faces the camera.
        Vector3 upAxis = Camera.main.transform.localToWorldMatrix.GetColumn(1);
		Vector3 forwardAxis = -Camera.main.transform.localToWorldMatrix.GetColumn(2);
		
		transform.rotation = Quaternion.LookRotation (forwardAxis, upAxis);
	}
}
