/*
 * Each frame sets local y to sharedProperties.EarthSize, keeping local x and z.
 */
using UnityEngine;

public class YPositionFromGlobals : MonoBehaviour {
    public SharedProperties sharedProperties;

	void Start () {
	
	}
	
	void Update () {
        transform.localPosition = new Vector3(transform.localPosition.x, sharedProperties.EarthSize, transform.localPosition.z);
    }
}
