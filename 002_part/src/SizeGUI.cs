/*
 * Draws an immediate-mode slider (range 5 to 400, starting at 50) on every GUI pass and copies its
 * value into sharedProperties.EarthSize, so anything reading EarthSize follows the slider.
 */
using UnityEngine;

public class SizeGUI : MonoBehaviour {
	public CameraController cameraController;
	public SharedProperties sharedProperties;
	private float earthSizeSliderValue = 50.0f;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void OnGUI() {
		earthSizeSliderValue = GUI.HorizontalSlider(new Rect(50,50,1820,50),earthSizeSliderValue, 5.0f, 400.0f);
		GUI.Label(new Rect(50,100,100,100),"World Size: " + earthSizeSliderValue);

		sharedProperties.EarthSize = earthSizeSliderValue;
	}
}
