/*
 * Keeps an object on a sphere of the given radius around the origin, with its up axis along the
 * radial direction. This runs in the editor outside play mode, or at runtime when applyInRuntime
 * is set.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SnapToEarth : MonoBehaviour {
	public bool applyInRuntime = false;
	public bool zAxisPointSouthTrigger = false;
	public bool zAxisPointNorthTrigger = false;
	public bool zAxisPointWestTrigger = false;
	public bool zAxisPointEastTrigger = false;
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
      // A zero position has no direction, so it is placed at the top of the sphere first.
      if(this.transform.position.magnitude < 0.001f) { this.transform.position = new Vector3(0.0f, radius, 0.0f); }
      Vector3 normalized = this.transform.position.normalized;

      // Rebuilds the rotation from the current forward with the radial direction as up, then
      // pushes the object out to the radius.
      this.transform.rotation = Utils.LookRotationUpPriority(this.transform.forward, normalized);
      this.transform.position = normalized * radius;

      // The four flags act as one-shot inspector buttons. Each sets a preset rotation, re-aligns
      // it to the radial up so only its heading carries over, and clears itself. If several are
      // set in one frame, they apply in order and the later ones overwrite the earlier.
      if (zAxisPointSouthTrigger) {
        transform.rotation = Quaternion.Euler(90, 90, 0);
        transform.rotation = Utils.LookRotationUpPriority(transform.forward, normalized);
        zAxisPointSouthTrigger = false;
      }
      if (zAxisPointNorthTrigger) {
        transform.rotation = Quaternion.Euler(-90, -90, 0);
        transform.rotation = Utils.LookRotationUpPriority(transform.forward, normalized);
        zAxisPointNorthTrigger = false;
      }
      if (zAxisPointWestTrigger) {
        transform.rotation = Quaternion.Euler(0, -90, -90);
        transform.rotation = Utils.LookRotationUpPriority(transform.forward, normalized);
        zAxisPointWestTrigger = false;
      }
      if (zAxisPointEastTrigger) {
        transform.rotation = Quaternion.Euler(0, 90, 90);
        transform.rotation = Utils.LookRotationUpPriority(transform.forward, normalized);
        zAxisPointEastTrigger = false;
      }
		}
	}

}
