using UnityEngine;

public class TrackMovement : MonoBehaviour {

    Vector3 previousPosition = Vector3.zero;

    // Use this for initialization
    void Start () {
        previousPosition = transform.position;
	}
	
	// Update is called once per frame
	void Update () {
        // Updates every frame, so it holds only the position from the same frame.
        previousPosition = transform.position;
    }
}
