using UnityEngine;

public class SkyDomeSizer : MonoBehaviour {
	public SharedProperties sharedProperties;
	/// <summary>
	/// Slightly above 1 so the dome sits just outside the world.
	/// </summary>
	public float scaleFactor = 1.025f;	// world is 4096 units, so factor it by something that makes for a pleasing balance between size and polygons

	// Use this for initialization
	void Start () {
		UpdateEarthRadius(sharedProperties.EarthSize);
	}
	
	// Update is called once per frame
	void Update () {
		// Reapplied every frame so the dome follows live changes to EarthSize, e.g. from the size
		// slider.
		UpdateEarthRadius(sharedProperties.EarthSize);
	}

	public void UpdateEarthRadius(float value) {
		// Example: EarthSize 50 with factor 1.025 gives a uniform scale of 51.25.
		this.transform.localScale = scaleFactor * value * Vector3.one;
	}
}
