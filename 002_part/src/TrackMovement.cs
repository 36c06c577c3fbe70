using UnityEngine;

public class TrackMovement : MonoBehaviour {

    Vector3 previousPosition = Vector3.zero;

    // Use this for initialization
    void Start () {
        previousPosition = transform.position;
	}
	
	// Update is called once per frame
	void Update () {
        // The axes are computed each frame but not used.
        Vector3 forwardAxis = Camera.main.cameraToWorldMatrix * new Vector3(0, 0, 1);
        Vector3 upAxis = Camera.main.cameraToWorldMatrix * new Vector3(0, 1, 0);
        Vector3 rightAxis = Camera.main.cameraToWorldMatrix * new Vector3(1, 0, 0);

        // Updates every frame, so it holds only the position from the same frame.
        previousPosition = transform.position;
    }
}
