/*
 * Each frame moves this object to sphereRadius from the world origin, in the player's direction
 * from the origin, and copies the player's rotation.
 */
using UnityEngine;

public class MinimapGlobe : MonoBehaviour {

	public Transform player;
	public float sphereRadius=0.5f;

	// Update is called once per frame
	void Update () 
	{
	
		Vector3 up = player.position.normalized;
		Vector3 scanPos = up*sphereRadius;
		transform.position = scanPos;
		transform.rotation = player.rotation;

	}
}
