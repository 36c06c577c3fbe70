/*
 * Enables this object's colliders only between the hang glider jump-done and stop-colliding
 * events. It forces a bailout when one of them touches a world-layer object while gliding.
 * Handlers are added in OnEnable and removed in OnDisable, so a disabled object gets no events.
 */
using UnityEngine;

public class HangGliderCollisionScript : MonoBehaviour {
	
	private bool gliding = false;
	public BoxCollider boxCollider;
	public MeshCollider meshCollider;
	
	void Start() {
		// These lookups replace any colliders assigned in the Inspector.
		boxCollider = GetComponent<BoxCollider>();
		meshCollider = GetComponent<MeshCollider>();
		
	}

	void OnEnable(){
		CustomEvents.PlayerHangGliderJumpDone += CustomEvents_PlayerHangGliderJumpDone;
		CustomEvents.PlayerHangGliderStopColliding += CustomEvents_PlayerHangGliderStopColliding;
	}

	void OnDisable(){
		CustomEvents.PlayerHangGliderJumpDone -= CustomEvents_PlayerHangGliderJumpDone;
		CustomEvents.PlayerHangGliderStopColliding -= CustomEvents_PlayerHangGliderStopColliding;
	}

	void CustomEvents_PlayerHangGliderStopColliding (GameObject player)
	{
		gliding = false;
		if (meshCollider) {
			meshCollider.enabled = false;
		}
		if (boxCollider) {
			boxCollider.enabled = false;
		}
	}

	void CustomEvents_PlayerHangGliderJumpDone (GameObject player)
	{
		gliding = true;
		if (meshCollider) {
			meshCollider.enabled = true;
		}
		if (boxCollider) {
			boxCollider.enabled = true;
		}
	}



	void OnTriggerEnter(Collider other) {
		if(gliding && other.gameObject.layer == Utils.worldLayerId) {
			if(Debug.isDebugBuild)
				Debug.Log("Canvas collider triggered, forcing bailout");
			CustomEvents.FireHangGliderBailout();
			// Clearing gliding means one glide triggers only a single bailout here.
			gliding = false;
		}
	}
}
