/*
 * Places the object on a sphere centred at the world origin from latitude and longitude in
 * degrees, at radius, which SharedProperties.EarthSize overrides when assigned. Start forces one
 * placement even when update is off, then restores the flag.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LongLatPosition : MonoBehaviour {

	/// <summary>
	/// Positions an object at given latitude and longitude on a spherical object
	/// </summary>

	[Range(-90, 90)]
	public float latitude;
	[Range(-180, 180)]
	public float longitude;

	public SharedProperties sharedProperties;

	public bool setUpVector = false;//up vector is projected from current position
	public float radius = 50;

	public bool update = true;

	void Start()
	{	bool savedUpdate = update;
		update =true;
		Update();

		update = savedUpdate;
	}


	void Update()
	{
		if (update) {
			if(sharedProperties!=null)
			radius = sharedProperties.EarthSize;
			float longP = longitude * Mathf.Deg2Rad; 
			float latP = latitude * Mathf.Deg2Rad;
			




			// Example: latitude 0, longitude 90 and radius 50 give (0, 0, 50); latitude 90 gives
			// (0, 50, 0).
			transform.position = new Vector3(Mathf.Cos (latP) * Mathf.Cos(longP) * radius,  Mathf.Sin (latP) * radius,  Mathf.Cos (latP) * Mathf.Sin(longP) * radius);
			if (setUpVector) {  
					transform.rotation = Utils.LookRotationUpPriority (transform.localToWorldMatrix.GetColumn (2).normalized, transform.position.normalized);
			}
		}

	}


	public void UpdateEarthRadius(float radius)
	{	
		// When sharedProperties is assigned, the Update call overwrites this radius again with
		// EarthSize.
		this.radius = radius;
		Update ();
	}
}
