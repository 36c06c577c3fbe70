/*
 * Each frame turns this object so its forward points opposite the marker's horizontal position
 * from the world origin. The turn is skipped while that direction lies within 0.1 degrees of world
 * forward.
 */
using UnityEngine;

public class MinimapCameraRotate : MonoBehaviour 
{
	public Transform marker;

	// Update is called once per frame
	void Update () 
	{
		Vector3 targetVector = new Vector3(marker.position.x, 0, marker.position.z);
		float angle = Vector3.Angle(targetVector, Vector3.forward);
		if(angle>0.1f)
		transform.rotation = Quaternion.FromToRotation(Vector3.forward, -targetVector.normalized);
	}
}
