using UnityEngine;

/// <summary>
/// Holds no behavior.
/// </summary>
public class TouchButton : MonoBehaviour {
	// Use this for initialization
	void Start () {
	    	
	}
	
	// Update is called once per frame
	void Update () {
	    	
	}
}
