/*
 * Each frame places this object distanceOut from the world origin along the target's direction and
 * points it back toward the origin, with world up as the up hint.
 */
using UnityEngine;

public class MinimapPositionRotateWithUp : MonoBehaviour 
{
	public Transform target;
	public float distanceOut = 2.0f;

	// Update is called once per frame
	void Update () 
	{
		Vector3 up = target.position.normalized;
		transform.position = up * distanceOut;
		transform.rotation = Quaternion.LookRotation(-up, Vector3.up);
	
	}
}
