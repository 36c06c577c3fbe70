using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class EarthSizeTextUpdate : MonoBehaviour {

	public SharedProperties sharedProperties;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// Rebuilds the string every frame; sharedProperties must be assigned.
		GetComponent<Text> ().text = "Earth Size: " + sharedProperties.EarthSize;
	}
}
