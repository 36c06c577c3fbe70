using UnityEngine;

public class UpFromPosition: MonoBehaviour {

	// Update is called once per frame
	void Update () 
    {
        // Keeps the forward heading but points up away from the world origin, so objects stand
        // upright on a sphere centred there.
        transform.rotation = Utils.LookRotationUpPriority(transform.forward, transform.position.normalized);
	}
}
