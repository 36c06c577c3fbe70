using UnityEngine;

public class ScaleFromGlobal : MonoBehaviour {
	public SharedProperties sharedProperties;
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		// Set every frame so it follows EarthSize changes at run time.
		transform.localScale = Vector3.one * sharedProperties.EarthSize;
	}
}
