/*
 * In the editor outside play mode, or at runtime when applyInRuntime is set, places the object on
 * a sphere of the given radius around the world origin and turns its forward toward the origin.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SnapLabelToEarth : MonoBehaviour {
	public bool applyInRuntime = false;
	public float radius = 10000.0f;

	// Use this for initialization
	void Start () {
		// In play mode the component disables itself unless applyInRuntime is set.
		if (Application.isPlaying) {
			this.enabled = applyInRuntime;
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (applyInRuntime || (Application.isEditor && !Application.isPlaying)) {
			// A position at the origin has no direction, so it is first moved to the top of the
			// sphere.
			if(this.transform.position.magnitude < 0.001f) { this.transform.position = new Vector3(0.0f, radius, 0.0f); }
			Vector3 normalized = this.transform.position.normalized;

			this.transform.rotation = Quaternion.LookRotation(-this.transform.position);

			this.transform.position = normalized * radius;
		}
	}
}
