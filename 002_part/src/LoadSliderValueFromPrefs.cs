using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class LoadSliderValueFromPrefs : MonoBehaviour {
    public string preferenceKey;

	// Use this for initialization
	void Start() {
        // NaN as the default tells a missing key apart from any stored value, so the slider keeps
        // its own value when nothing is saved.
        if (!string.IsNullOrEmpty(preferenceKey)) {
            float value = PlayerPrefs.GetFloat(preferenceKey, float.NaN);
            if (!float.IsNaN(value)) {
                GetComponent<Slider>().value = value;
            }
        }
    }
	
	// Update is called once per frame
	void Update () {
	}
}
