using UnityEngine;

/// <summary>
/// Has no behaviour; DayNightManager does the cycle.
/// </summary>
public class DayNightControl : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
